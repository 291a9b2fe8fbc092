/*
 * Declares a string-keyed store of released jobs. It offers bool-returning add and pop (pop gives
 * the job back through an out parameter), a load from a redirected job into a destination job, and
 * cleanup.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;

public interface IReleasedLocalJobsManager
{
    bool AddReleasedJob(string jobId, PrintJob job);
    void DoCleanup();
    void LoadReleasedJobInfo(PrintJob dest, PrintJob redirectedJob);
    bool PopReleasedJob(string jobId, out PrintJob job);
}
