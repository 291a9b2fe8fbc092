using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.SecurePrint;

/// <summary>
/// Takes care of cleaning up expired secure print jobs.
/// </summary>
public interface IExpiredJobsHelper
{
    /// <summary>
    /// Removes the expired retained jobs from the local directory.
    /// </summary>
    void ExpireOldRetainedJobs(List<PrintJob> retainedJobs);

    /// <summary>
    /// Removes the orphaned temp files from the local directory.
    /// </summary>
    void RemoveOrphanedTempFiles(List<PrintJob> retainedJobs);
}
