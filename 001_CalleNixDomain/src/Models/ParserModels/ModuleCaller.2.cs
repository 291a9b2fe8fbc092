/*
 * Identifies the calling module; numbering starts at 1, which leaves zero unnamed.
 */
namespace CalleNix.Domain.Models.ParserModels;

public enum ModuleCaller
{
    Agent = 1,
    NTester = 2,
    ParserCaller = 3,
    Releaser = 4
};
