/*
 * Runs a CUPS print job through a fixed pipeline: record its id as recently handled, pre-process
 * it, hand it to the job processor unless the ignore validator flags it, then post-process it with
 * the result. ProcessJob and ProcessReleasedJob follow the same steps and differ only in the
 * post-processing call, where the released variant also passes the release input. The processor's
 * result, or ContinueExecution for an ignored job, goes to post-processing and is also returned to
 * the caller.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Validators;
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Features.JobProcessing.Cups;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Application.Features.CupsOnly
{
    /// <summary>
    /// Responsible for the job processing
    /// </summary>
    public class CupsJobFeature : ICupsJobFeature
    {
        private readonly ICupsJobPreProcess cupsJobPreProcess;
        private readonly ICupsJobPostProcess cupsJobPostProcess;
        private readonly IJobProcessor jobProcessor;
        private readonly IRecentlyProcessedJobs recentlyProcessedJobs;
        private readonly IIgnoredJobValidator ignoredJobValidator;

        public CupsJobFeature(ICupsJobPreProcess cupsJobPreProcess,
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
            // Adds this job to the list of recently handled jobs, so we can deal with duplicated jobs
            recentlyProcessedJobs.AddJob(printJob.JobId);

            // Pre-processing runs before validation, so the validator and processor get the job
            // after PreProcess has handled it.
            cupsJobPreProcess.PreProcess(printJob);

            // When ValidateJobException returns true the job processor is skipped and
            // ContinueExecution becomes the result; only false sends the job to jobProcessor.
            var jobResult = !ignoredJobValidator.ValidateJobException(printJob) ?
                await jobProcessor.ProcessJob(printJob, cToken) :
                JobResult.ContinueExecution;

            // Post-processing runs for both processed and ignored jobs and is not awaited here.
            cupsJobPostProcess.PostProcess(printJob, jobResult, cToken);

            return jobResult;
        }

        public async Task<JobResult> ProcessReleasedJob(PrintJob printJob, ReleaseJobApiInput input, CancellationToken cToken)
        {
            // Adds this job to the list of recently handled jobs, so we can deal with duplicated jobs
            recentlyProcessedJobs.AddJob(printJob.JobId);

            cupsJobPreProcess.PreProcess(printJob);

            var jobResult = !ignoredJobValidator.ValidateJobException(printJob) ?
                await jobProcessor.ProcessJob(printJob, cToken) :
                JobResult.ContinueExecution;

            // Same as ProcessJob except this step, which also receives the release input.
            cupsJobPostProcess.PostProcessReleasedJob(printJob, input, jobResult, cToken);

            return jobResult;
        }
    }
}
