/*
 * Invalid is -1, so the zero default of SecPosition is Left, not Invalid.
 */
namespace CalleNix.Domain.Models.ParserModels;

public enum SecPosition
{
    Invalid = -1,
    Left = 0,
    Top = 1,
    Right = 2,
    Bottom = 3
};
