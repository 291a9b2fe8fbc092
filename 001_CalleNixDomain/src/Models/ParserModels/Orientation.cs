/*
 * Page orientation with explicit values; zero is Unknown, the default.
 */
namespace CalleNix.Domain.Models.ParserModels;

public enum Orientation
{
    Unknown = 0,
    Portrait = 1,
    Landscape = 2
};
