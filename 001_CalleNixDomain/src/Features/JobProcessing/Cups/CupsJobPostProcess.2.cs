/*
 * Finishes a CUPS job once processing has produced a JobResult. A redirected job is canceled
 * locally and deleted when it is mapped to a virtual queue. Any other non-success result cancels
 * and deletes both the job and its converted copy. A successful job is either handed to local
 * retention or, when a converted CUPS job exists, recorded as recently processed and resumed with
 * "lp -i <id> -H resume". PostProcessReleasedJob handles jobs released through the releaser: on
 * success it stores the release input in the releaser contingency cache, which feeds the printer
 * list of the contingency popup, and then resumes the held original job and any converted job.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.Contingency;
using CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.Features.JobProcessing.Cups;

public class CupsJobPostProcess(
    IJobCancel jobCancel,
    IJobDeleter jobDeleter,
    IUnixProcessCaller unixProcessCaller,
    IRecentlyProcessedJobs recentlyProcessedJobs,
    IReleaserContingencyCache releaserContingencyCache,
    ILocallyRetainedJobManager locallyRetainedJobManager) : ICupsJobPostProcess
{
    public void PostProcess(PrintJob printJob, JobResult jobResult, CancellationToken cToken)
    {
        switch (jobResult)
        {
            case JobResult.Redirected:
                HandleRedirectedJob(printJob, cToken);
                return;
            // Redirected is matched first, so this arm takes every result except Success and
            // Redirected; Success falls out of the switch.
            case not JobResult.Success:
                HandleFailedJob(printJob, cToken);
                return;
        }
        
        // Retention returns early, so a locally retained job that also has a converted copy does
        // not get that copy resumed here.
        if (printJob.SecurePrint.IsRetainedLocally)
        {
            HandleRetainedJob(printJob);
            return;
        }
        
        if (!string.IsNullOrWhiteSpace(printJob.ConvertedCupsJobId))
        {
            HandleConvertedJob(printJob);
        }
    }

    public void PostProcessReleasedJob(PrintJob printJob, ReleaseJobApiInput input, JobResult jobResult, CancellationToken cToken)
    {
        if (jobResult == JobResult.Success)
        {
            releaserContingencyCache.SaveToCache(input);
            HandleReleasedJob(printJob);

            if (!string.IsNullOrWhiteSpace(printJob.ConvertedCupsJobId))
            {
                HandleConvertedJob(printJob);
            }
        }
        else
        {
            HandleFailedJob(printJob, cToken);
        }
    }

    private void HandleFailedJob(PrintJob printJob, CancellationToken cToken)
    {
        // The void method blocks on both cancellations. The original job passes true as the fourth
        // argument only when its policies carry a nonzero CancellationId. The converted job is
        // canceled with the last flag set instead.
        jobCancel.CancelJobProcess(printJob.JobId,0, cToken, printJob.Policies.CancellationId != 0, false).GetAwaiter().GetResult();
        jobCancel.CancelJobProcess(printJob.ConvertedCupsJobId, 0, cToken, false, true).GetAwaiter().GetResult();
        jobDeleter.DeleteJob(printJob.JobId);
        // The converted job is deleted only when it has an id; the original is always deleted.
        if (!string.IsNullOrWhiteSpace(printJob.ConvertedCupsJobId))
        {
            jobDeleter.DeleteJob(printJob.ConvertedCupsJobId);
        }
    }

    private void HandleRedirectedJob(PrintJob printJob, CancellationToken cToken)
    {
        jobCancel.CancelJobProcess(printJob.JobId, 0, cToken, false, true);
        // Only jobs mapped to a virtual queue are deleted after redirection; others are only
        // canceled.
        if (printJob.MappedVirtualQueue != null)
        {
            jobDeleter.DeleteJob(printJob.JobId);
        }
    }

    private void HandleRetainedJob(PrintJob printJob)
    {
        locallyRetainedJobManager.RetainJob(printJob);
    }

    private void HandleConvertedJob(PrintJob printJob)
    {
        // The original job id is recorded, while the converted job is the one resumed in CUPS.
        recentlyProcessedJobs.AddJob(printJob.JobId);
        unixProcessCaller.CallProcess(ServiceDefaults.Lp, $"-i {printJob.ConvertedCupsJobId} -H resume");
    }

    private void HandleReleasedJob(PrintJob printJob)
    {
        recentlyProcessedJobs.AddJob(printJob.JobId);
        // Releasing resumes the original held job itself, unlike HandleConvertedJob.
        unixProcessCaller.CallProcess(ServiceDefaults.Lp, $"-i {printJob.JobId} -H resume");
    }
}
