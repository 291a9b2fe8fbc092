/*
 * Declares a synchronous step that returns a boolean, yet still accepts a cancellation token.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public interface IOsInteropStep
{
    bool ExecuteStep(PrintJob job, CancellationToken cToken);
}
