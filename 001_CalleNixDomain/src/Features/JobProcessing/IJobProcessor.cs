/*
 * Processes one print job and returns its JobResult asynchronously.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing;
public interface IJobProcessor
{
    Task<JobResult> ProcessJob(PrintJob job, CancellationToken cToken);
}
