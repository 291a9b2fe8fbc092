/*
 * Duplex modes with explicit values; zero is Unknown and Simplex is 1.
 */
namespace CalleNix.Domain.Models.ParserModels;

public enum PrintMode
{
    Unknown = 0,
    Simplex = 1,
    Horizontal = 2,
    Vertical = 3
};
