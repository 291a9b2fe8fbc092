/*
 * Declares an async step on a print job that returns no value.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public interface IPostAuthStep
{
    Task ExecuteStep(PrintJob job, CancellationToken cToken);
}
