/*
 * Blocks a job that matches one submitted within a configured time window. The first job of a kind
 * passes and is recorded, and later matching jobs inside the window are denied by throwing.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;

namespace CalleNix.Domain.Features.Settings;

public class DuplicateJobsFeature(IDuplicateJobsManager duplicateJobsManager) : IDuplicateJobsFeature {

    public void ExecuteFeature(PrintJob job) {
        var timeSpan = job.Settings.BlockDuplicateJobs.TotalSeconds;
        // A zero or negative window disables the feature.
        if (timeSpan <= 0) {
            JobContext.Logger.Debug("DuplicateJobs feature is disabled");
            return;
        }

        JobContext.Logger.Debug("DuplicateJobs feature is enabled", timeSpan);
        var isDuplicate = duplicateJobsManager.IsDuplicate(job);
        if (isDuplicate) {
            // A blocked duplicate is not recorded again, so its window still runs from the first
            // accepted job.
            job.Policies.CancellationId = 0;
            job.Policies.PolicyAllowance = PolicyAllowance.Denied;
            job.Policies.BlockReason = BlockType.BlockedByPolicy;
            job.Policies.AlertMessages.Add("@@DuplicateJobLimit");
            throw new JobBlockedException("Job is a duplicate. Blocking it");
        }
        
        // ok, lets add this one to the black list
        JobContext.Logger.Debug("This job will be added to the blacklist. All jobs with same title, user and page count submitted within the next {0} seconds will be blocked", timeSpan);
        duplicateJobsManager.AddJob(job);
    }
}
