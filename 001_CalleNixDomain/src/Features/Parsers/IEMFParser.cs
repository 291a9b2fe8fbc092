/*
 * Declares running a command that returns a ParserResult, plus a validity check on a path.
 */
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Domain.Features.Parsers;

public interface IEMFParser
{
    ParserResult Execute(ParserCommand cmd);
    bool IsValid(string path);
}
