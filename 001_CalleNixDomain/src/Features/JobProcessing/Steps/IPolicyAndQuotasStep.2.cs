/*
 * Declares an async step on a print job with no result value.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public interface IPolicyAndQuotasStep
{
    Task ExecuteStep(PrintJob job, CancellationToken cToken);
}
