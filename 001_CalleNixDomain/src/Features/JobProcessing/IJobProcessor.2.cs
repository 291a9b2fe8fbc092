/*
 * Declares async processing of a print job into a JobResult.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing;

public interface IJobProcessor
{
    Task<JobResult> ProcessJob(PrintJob job, CancellationToken cToken);
}
