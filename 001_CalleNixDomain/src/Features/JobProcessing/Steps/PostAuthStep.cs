/*
 * Runs the duplicate-job, copy-blocking and maximum-job warning features in that order,
 * synchronously, then returns a completed task.
 */
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public class PostAuthStep(IDuplicateJobsFeature duplicateJobsFeature, IBlockCopiesFeature blockCopiesFeature, IMaxJobWarningFeature maxJobWarningFeature) : IPostAuthStep
{
    public Task ExecuteStep(PrintJob job, CancellationToken cToken)
    {
        duplicateJobsFeature.ExecuteFeature(job);
        blockCopiesFeature.ExecuteFeature(job);
        maxJobWarningFeature.ExecuteFeature(job);
        return Task.CompletedTask;
    }
}
