using CalleNix.Domain.Features.SessionMemory;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps
{
    /// <summary>
    /// Represents the post-processing step of a print job.
    /// This step updates the session memory cache when an update is pending.
    /// </summary>
    public class PostProcessStep : IPostProcessStep
    {
        private readonly ISessionMemoryCache sessionMemoryCache;

        /// <summary>
        /// Initializes the instance with the session memory cache service.
        /// </summary>
        public PostProcessStep(ISessionMemoryCache sessionMemoryCache)
        {
            this.sessionMemoryCache = sessionMemoryCache;
        }

        /// <summary>
        /// Executes the post-processing logic for the specified print job.
        /// </summary>
        /// <param name="job">The print job to process.</param>
        /// <param name="cToken">Cancellation token for the operation.</param>
        public Task ExecuteStep(PrintJob job, CancellationToken cToken)
        {
            // The cache is not saved for jobs released by the releaser or in releaser contingency
            // mode, so only the original submission updates session memory.
            if (!job.SecurePrint.IsReleasedByReleaser &&
                !job.SecurePrint.ReleaserContingencyMode &&
                job.SessionMemory.EnabledForThisJob &&
                job.SessionMemory.Cache.UpdatePending)
            {
                sessionMemoryCache.SaveCache(job);
            }

            return Task.CompletedTask;
        }
    }
}
