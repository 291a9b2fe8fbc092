/*
 * Runs a print job that comes in through the CUPS path. It records the job id as recently
 * processed, pre-processes the job, runs the shared job pipeline unless the job counts as ignored,
 * and then post-processes the job with the result. ProcessJob and ProcessReleasedJob follow the
 * same sequence. They differ only in the post-process call, where a released job also passes its
 * release input.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Commons.Validators;
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Features.JobProcessing.Cups;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Application.JobProcess.Cups;

public class CupsJobService : ICupsJobService
{
    private readonly ICupsJobPreProcess cupsJobPreProcess;
    private readonly ICupsJobPostProcess cupsJobPostProcess;
    private readonly IJobProcessor jobProcessor;
    private readonly IRecentlyProcessedJobs recentlyProcessedJobs;
    private readonly IIgnoredJobValidator ignoredJobValidator;

    public CupsJobService(
        ICupsJobPreProcess cupsJobPreProcess,
        ICupsJobPostProcess cupsJobPostProcess,
        IJobProcessor jobProcessor,
        IRecentlyProcessedJobs recentlyProcessedJobs,
        IIgnoredJobValidator ignoredJobValidator)
    {
        this.cupsJobPostProcess = cupsJobPostProcess;
        this.jobProcessor = jobProcessor;
        this.recentlyProcessedJobs = recentlyProcessedJobs;
        this.ignoredJobValidator = ignoredJobValidator;
        this.cupsJobPreProcess = cupsJobPreProcess;
    }

    public async Task<JobResult> ProcessJob(PrintJob printJob, CancellationToken cToken)
    {
        // The id is recorded before any processing. If a later step throws, the job still stays in
        // the recently processed list.
        recentlyProcessedJobs.AddJob(printJob.JobId);

        cupsJobPreProcess.PreProcess(printJob);

        // A true result from ValidateJobException marks the job as ignored. The pipeline is then
        // skipped and the job counts as Success, and post-processing still runs with that result.
        var result = !ignoredJobValidator.ValidateJobException(printJob) ? await jobProcessor.ProcessJob(printJob, cToken) : JobResult.Success;
        cupsJobPostProcess.PostProcess(printJob, result, cToken);
        return result;
    }

    public async Task<JobResult> ProcessReleasedJob(PrintJob printJob, ReleaseJobApiInput input, CancellationToken cToken)
    {
        recentlyProcessedJobs.AddJob(printJob.JobId);

        cupsJobPreProcess.PreProcess(printJob);

        var result = !ignoredJobValidator.ValidateJobException(printJob) ? await jobProcessor.ProcessJob(printJob, cToken) : JobResult.Success;
        // Same steps as ProcessJob. The only difference is that the release input goes to
        // post-processing.
        cupsJobPostProcess.PostProcessReleasedJob(printJob, input, result, cToken);
        return result;
    }
}
