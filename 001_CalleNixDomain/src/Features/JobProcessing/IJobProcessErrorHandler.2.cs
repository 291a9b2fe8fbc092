/*
 * Declares an async handler that maps a job and an exception to a JobResult.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing;

public interface IJobProcessErrorHandler
{
    Task<JobResult> HandleError(PrintJob job, Exception ex, CancellationToken cToken);
}
