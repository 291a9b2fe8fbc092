/*
 * Media types with explicit values; Unknown is zero and so the default.
 */
namespace CalleNix.Domain.Models.ParserModels;

public enum MediaType
{
    Unknown = 0,
    Standard = 1,
    Transparency = 2,
    Glossy = 3
}
