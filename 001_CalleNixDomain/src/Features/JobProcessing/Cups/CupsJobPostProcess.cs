/*
 * Finishes a CUPS job after processing by running lp commands on the original job and on any
 * converted job. PostProcess and PostProcessReleasedJob pick one path from the result. A failure
 * cancels and deletes both jobs. A job retained locally is put on hold and gets a backup
 * conversion PDF. A released or converted job is recorded in recentlyProcessedJobs and then
 * resumed. A successful release also records the printer in the contingency cache before the
 * resume.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.Contingency;
using CalleNix.Domain.Features.Policies.Conversion;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.Features.JobProcessing.Cups;

public class CupsJobPostProcess : ICupsJobPostProcess
{
    private readonly IJobCancel jobCancel;
    private readonly IJobDeleter jobDeleter;    
    private readonly IUnixProcessCaller unixProcessCaller;    
    private readonly IConversionHelper conversionHelper;
    private readonly IRecentlyProcessedJobs recentlyProcessedJobs;
    private readonly IReleaserContingencyCache releaserContingencyCache;

    public CupsJobPostProcess(IJobCancel jobCancel, IJobDeleter jobDeleter, IUnixProcessCaller unixProcessCaller, IConversionHelper conversionHelper, IRecentlyProcessedJobs recentlyProcessedJobs, IReleaserContingencyCache releaserContingencyCache)
    {        
        this.jobCancel = jobCancel;
        this.jobDeleter = jobDeleter;
        this.unixProcessCaller = unixProcessCaller;       
        this.conversionHelper = conversionHelper;
        this.recentlyProcessedJobs = recentlyProcessedJobs;
        this.releaserContingencyCache = releaserContingencyCache;        
    }

    public void PostProcess(PrintJob printJob, JobResult jobResult, CancellationToken cToken)
    {
        // The order of checks matters: a failed job is never held or resumed, and a retained job
        // skips the converted-job resume even when it has a converted id.
        if (jobResult != JobResult.Success)
        {
            HandleFailedJob(printJob, cToken);
            return;
        }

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
            // A released job resumes the original job, and then also the converted job if there is
            // one.
            HandleReleasedJob(printJob);

            if (!string.IsNullOrWhiteSpace(printJob.ConvertedCupsJobId))
            {
                HandleConvertedJob(printJob);
            }
            return;
        }

        HandleFailedJob(printJob, cToken);
    }

    private void HandleFailedJob(PrintJob printJob, CancellationToken cToken)
    {
        // The last argument is true only when the job's policies carry a non-zero CancellationId.
        // Both cancels wait for completion before the deletes. The converted id is cancelled
        // without a blank check; its deletion below does check for blank.
        jobCancel.CancelJobProcess(printJob.JobId, 0, cToken, printJob.Policies.CancellationId != 0).GetAwaiter().GetResult();
        jobCancel.CancelJobProcess(printJob.ConvertedCupsJobId, 0, cToken, false).GetAwaiter().GetResult();

        jobDeleter.DeleteJob(printJob.JobId);

        if (!string.IsNullOrWhiteSpace(printJob.ConvertedCupsJobId))
        {
            jobDeleter.DeleteJob(printJob.ConvertedCupsJobId);
        }
    }

    private void HandleRetainedJob(PrintJob printJob)
    {        
        // lp -i with -H hold keeps the spooled job from printing until a later -H resume on the
        // same id.
        unixProcessCaller.CallProcess("/usr/bin/lp", $"-i {QuoteArgument(printJob.JobId)} -H hold");

        try
        {            
            conversionHelper.CreateTemporaryConversionFile(printJob);
        }
        catch (Exception ex)
        {
            // The hold has already been issued and stays in place; only the backup conversion file
            // is missing.
            JobContext.Logger.Error("Conversion is disabled for this job: Error backing up the temp conversion PDF. {0}", ex.Message);            
        }
    }

    private void HandleConvertedJob(PrintJob printJob)
    {        
        recentlyProcessedJobs.AddJob(printJob.JobId);
        unixProcessCaller.CallProcess("/usr/bin/lp", $"-i {QuoteArgument(printJob.ConvertedCupsJobId)} -H resume");        
    }

    private void HandleReleasedJob(PrintJob printJob)
    {
        recentlyProcessedJobs.AddJob(printJob.JobId);
        unixProcessCaller.CallProcess("/usr/bin/lp", $"-i {QuoteArgument(printJob.JobId)} -H resume");        
    }

    /// <summary>
    /// Wraps the value in double quotes so the id stays one lp argument. Backslashes are escaped
    /// before quotes, so the backslashes added for quotes are not doubled. Example: a"b becomes
    /// "a\"b", a\b becomes "a\\b", and null becomes "".
    /// </summary>
    private static string QuoteArgument(string? value)
    {
        return "\"" + (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }
}
