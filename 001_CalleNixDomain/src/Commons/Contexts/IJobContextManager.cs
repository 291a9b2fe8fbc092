/*
 * Runs a job-processing delegate inside a prepared job context and returns its JobResult.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons.Contexts
{
    public interface IJobContextManager
    {
        Task<JobResult> RunOnJobContext(PrintJob printJob, Func<Task<JobResult>> method, CancellationToken cToken);
    }
}
