/*
 * Mono starts at 1, so a zero value names none of these members.
 */
namespace CalleNix.Domain.Models.ParserModels;

public enum LastPageColor
{
    Mono = 1,
    Color,
    Blank
};
