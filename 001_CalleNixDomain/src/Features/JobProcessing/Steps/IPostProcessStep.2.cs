/*
 * Declares an async step on a print job with no return value.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public interface IPostProcessStep
{
    Task ExecuteStep(PrintJob job, CancellationToken cToken);
}
