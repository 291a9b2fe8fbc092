/*
 * Runs a job-processing delegate for a print job and reports the outcome as one of the JobResult
 * values.
 */
namespace CalleNix.Domain.Commons.Contexts;

using CalleNix.Domain.Models;
using System.Threading;

public interface IJobContextManager
{
    public Task<JobResult> RunOnJobContext(PrintJob printJob, Func<Task<JobResult>> method, CancellationToken cToken);
}

public enum JobResult
{
    Success,
    Blocked,
    Error,
    UserCanceled,
    Redirected,
    OfflinePrinter
}
