/*
 * Saves the session memory cache after a job has been processed. The save happens only when the
 * releaser did not release the job, releaser contingency mode is off, session memory is enabled
 * for the job, and the cache has an update pending.
 */
using CalleNix.Domain.Features.SessionMemory;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public class PostProcessStep(ISessionMemoryCache sessionMemoryCache) : IPostProcessStep
{
    public Task ExecuteStep(PrintJob job, CancellationToken cToken)
    {
        // For example, a job released by the releaser makes this false, so nothing is saved even
        // when an update is pending.
        bool notReleasedByReleaser = !job.SecurePrint.IsReleasedByReleaser && !job.SecurePrint.ReleaserContingencyMode;
        if (notReleasedByReleaser && job.SessionMemory.EnabledForThisJob && job.SessionMemory.Cache.UpdatePending)
        {
            sessionMemoryCache.SaveCache(job);
        }
        return Task.CompletedTask;
    }
}
