/*
 * Declares a synchronous step with no result that still accepts a cancellation token.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public interface IParserStep
{
    void ExecuteStep(PrintJob job, CancellationToken cToken);
}
