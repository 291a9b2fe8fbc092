using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps
{
    /// <summary>
    /// Performs post-authentication validations and enforcement.
    /// Includes duplicate detection, copy blocking, and warning limits.
    /// </summary>
    public class PostAuthStep : IPostAuthStep
    {
        private readonly IDuplicateJobsFeature duplicateJobsFeature;
        private readonly IBlockCopiesFeature blockCopiesFeature;
        private readonly IMaxJobWarningFeature maxJobWarningFeature;

        /// <summary>
        /// Initializes the instance with services for duplicate checking and copy blocking.
        /// </summary>
        public PostAuthStep(IDuplicateJobsFeature duplicateJobsFeature, IBlockCopiesFeature blockCopiesFeature, IMaxJobWarningFeature maxJobWarningFeature)
        {
            this.duplicateJobsFeature = duplicateJobsFeature;
            this.blockCopiesFeature = blockCopiesFeature;
            this.maxJobWarningFeature = maxJobWarningFeature;
        }

        /// <summary>
        /// Executes validation logic for the specified print job.
        /// </summary>
        /// <param name="job">The print job to validate.</param>
        /// <param name="cToken">Cancellation token for the operation.</param>
        public Task ExecuteStep(PrintJob job, CancellationToken cToken)
        {
            // Duplicate detection runs before copy blocking and the max-job warning, and all run
            // synchronously; the returned task is always already complete.
            duplicateJobsFeature.ExecuteFeature(job);
            blockCopiesFeature.ExecuteFeature(job);
            maxJobWarningFeature.ExecuteFeature(job);
            return Task.CompletedTask;
        }
    }
}
