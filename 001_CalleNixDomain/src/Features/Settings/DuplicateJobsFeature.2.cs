/*
 * Blocks a print job that matches one seen within the job's BlockDuplicateJobs window: it marks
 * the job's policies as denied and throws JobBlockedException. Any other job is recorded, so later
 * matches within the window are blocked. A window of zero or less turns the check off.
 */
namespace CalleNix.Domain.Features.Settings;
using Commons.Contexts;
using Commons.Exceptions;
using Defaults;
using Models;

public class DuplicateJobsFeature(IDuplicateJobsManager duplicateJobsManager) : IDuplicateJobsFeature
{
    public void ExecuteFeature(PrintJob job)
    {
        double bWindow = job.Settings.BlockDuplicateJobs.TotalSeconds;
        
        if (bWindow <= 0)
        {
            JobContext.Logger.Debug("DuplicateJobs feature is disabled");
            return;
        }
        
        JobContext.Logger.Debug("DuplicateJobs feature is enabled", bWindow);
        
        if (duplicateJobsManager.IsDuplicate(job))
        {
            // The policy fields are set before the throw, so they are already on the job when the
            // exception propagates.
            job.Policies.CancellationId = 0;
            job.Policies.PolicyAllowance = PolicyAllowance.Denied;
            job.Policies.BlockReason = BlockType.BlockedByPolicy;
            job.Policies.AlertMessages.Add(GlobalizationConstants.DuplicateJobLimit);
            
            throw new JobBlockedException("Job is a duplicate. Blocking it");
        }
        
        JobContext.Logger.Debug("This job will be added to the blacklist. All jobs with same title, user and page count submitted within the next {0} seconds will be blocked", bWindow);
        
        duplicateJobsManager.AddJob(job);
    }
}
