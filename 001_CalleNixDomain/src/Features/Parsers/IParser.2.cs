/*
 * Declares parser execution from a module caller, a command and a cancellation token.
 */
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Domain.Features.Parsers;

public interface IParser
{
    ParserResult Execute(ModuleCaller moduleCaller, ParserCommand parserCommand, CancellationToken cToken);
}
