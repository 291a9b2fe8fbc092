using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

/// <summary>
/// The step to execute the parser library.
/// </summary>
public interface IParserStep
{
    /// <summary>
    /// Runs synchronously, unlike most steps, so it blocks its caller until done.
    /// </summary>
    void ExecuteStep(PrintJob job, CancellationToken cToken);
}
