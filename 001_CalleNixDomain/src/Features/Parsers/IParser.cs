using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Domain.Features.Parsers;

/// <summary>
/// Managers the execution of our parser library.
/// </summary>
public interface IParser
{
    /// <summary>
    /// Execute the parser library.
    /// </summary>
    /// <param name="moduleCaller">Defines what module is calling this parser.</param>
    /// <param name="parserCommand">Command to send to parser.</param>
    /// <param name="cToken">Cancellation token.</param>
    /// <returns>Parser lib execution result.</returns>
    ParserResult Execute(ModuleCaller moduleCaller, ParserCommand parserCommand, CancellationToken cToken);
}
