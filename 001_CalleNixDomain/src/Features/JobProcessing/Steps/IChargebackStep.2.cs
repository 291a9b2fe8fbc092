/*
 * Declares an async step on a print job that returns no result.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public interface IChargebackStep
{
    Task ExecuteStep(PrintJob job, CancellationToken cToken);
}
