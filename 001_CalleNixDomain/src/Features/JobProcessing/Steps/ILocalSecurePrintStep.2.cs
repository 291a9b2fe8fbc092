/*
 * Declares an async step on a print job that returns a boolean.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public interface ILocalSecurePrintStep
{
    Task<bool> ExecuteStep(PrintJob job, CancellationToken cToken);
}
