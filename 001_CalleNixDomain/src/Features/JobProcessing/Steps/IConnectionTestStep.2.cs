/*
 * Declares an async step on a print job with no return value.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public interface IConnectionTestStep
{
    Task ExecuteStep(PrintJob job, CancellationToken cToken);
}
