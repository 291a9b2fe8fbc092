/*
 * Processes a Windows spooler job from start to finish. Inside the job context it runs the legacy
 * or the current processor, unless the job is ignored. It then settles the spooler side according
 * to the result: cancel, confirm billing, or cancel with printed pages. After the context returns,
 * any result other than Success deletes the spooler job and any XPS companion. A successful job is
 * then handed to local retention, or else to contingency redirect, in that order of precedence.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Commons.Validators;
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;
using CalleNix.Domain.Legacy;
using CalleNix.Domain.Models;
using CalleNix.Infra.ExternalServices.WinSpool;

namespace CalleNix.Application.JobProcess.Windows;

public class WinJobService : IWinJobService
{
    private readonly IJobContextManager jobContextManager;
    private readonly IIgnoredJobValidator ignoredJobValidator;
    private readonly IJobProcessor jobProcessor;
    private readonly IBillingFeature billingFeature;
    private readonly IJobCancel jobCancel;
    private readonly IWinJobGetter winJobGetter;
    private readonly IJobDeleter jobDeleter;
    private readonly ILocallyRetainedJobManager locallyRetainedJobManager;
    private readonly IJobRedirector redirector;
    private readonly IJobProcessorLegacy jobProcessorLegacy;

    public WinJobService(
        IJobContextManager jobContextManager,
        IIgnoredJobValidator ignoredJobValidator,
        IJobProcessor jobProcessor,
        IBillingFeature billingFeature,
        IJobCancel jobCancel,
        IWinJobGetter winJobGetter,
        IJobDeleter jobDeleter,
        ILocallyRetainedJobManager locallyRetainedJobManager,
        IJobProcessorLegacy jobProcessorLegacy,
        IJobRedirector redirector)
    {
        this.jobContextManager = jobContextManager;
        this.ignoredJobValidator = ignoredJobValidator;
        this.jobProcessor = jobProcessor;
        this.billingFeature = billingFeature;
        this.jobCancel = jobCancel;
        this.winJobGetter = winJobGetter;
        this.jobDeleter = jobDeleter;
        this.locallyRetainedJobManager = locallyRetainedJobManager;
        this.jobProcessorLegacy = jobProcessorLegacy;
        this.redirector = redirector;
    }

    public async Task ProcessJob(PrintJob printJob, CancellationToken cToken)
    {
        // A null job is dropped without any processing, billing or logging.
        if (printJob == null)
        {
            return;
        }

        // JobId must parse as an unsigned integer, otherwise this throws before any context or
        // processing is set up. For example, "42" becomes 42, while "-1" or "abc" throw.
        var jobId = uint.Parse(printJob.JobId);

        var result = await jobContextManager.RunOnJobContext(printJob, async () =>
        {
            JobResult result = JobResult.Success;
            // An ignored job keeps Success without being processed. It still goes through the
            // success branch below, so it is either cancelled or has its billing confirmed.
            if (!ignoredJobValidator.ValidateJobException(printJob))
            {
                result = printJob.IsLegacy
                    ? await jobProcessorLegacy.ProcessJobLegacy(printJob, cToken)
                    : await jobProcessor.ProcessJob(printJob, cToken);
            }

            if (result == JobResult.Success)
            {
                if (printJob.SecurePrint.IsRetainedByHttp)
                {
                    JobContext.Logger.Debug("Cancelling this job because it has been retained using the Releaser's HTTP API");
                    // Cancelled with zero printed pages, no billing and no quota revert, because
                    // the job lives on in the Releaser.
                    jobCancel.CancelJobProcess(printJob.JobId, 0, cToken, doBilling: false, skipRevertQuotas: true);
                }
                else
                {
                    billingFeature.ConfirmBilling(printJob.JobId);
                }
            }
            else if (result == JobResult.Redirected)
            {
                // Redirected jobs are cancelled the same way as HTTP-retained ones: no billing and
                // quotas kept.
                jobCancel.CancelJobProcess(printJob.JobId, 0, cToken, doBilling: false, skipRevertQuotas: true);
            }
            else
            {
                // The page count is read from the spooler using the numeric id. Billing of the
                // cancellation happens only when the job's policies carry a non-zero
                // CancellationId, and quotas are reverted.
                var printedPages = winJobGetter.GetPrintedPages(jobId);
                jobCancel.CancelJobProcess(printJob.JobId, printedPages, cToken, doBilling: printJob.Policies.CancellationId != 0, skipRevertQuotas: false);
            }

            return result;
        }, cToken);

        // Redirected also counts as not Success here, so redirected jobs are deleted from the
        // spooler too.
        if (result != JobResult.Success)
        {
            // Deletes by the parsed id turned back into text. For example, a JobId of "007" is
            // deleted as "7".
            jobDeleter.DeleteJob(jobId.ToString());

            if (!string.IsNullOrWhiteSpace(printJob.XpsJobId))
            {
                jobDeleter.DeleteJob(printJob.XpsJobId);
            }
        }
        else if (printJob.SecurePrint.IsRetainedLocally)
        {
            locallyRetainedJobManager.RetainJob(printJob);
        }
        else if (printJob.SecurePrint.ReleaserContingencyMode)
        {
            RedirectJob(printJob, jobId, cToken);
        }
    }

    /// <summary>
    /// Sends the job to the Releaser contingency address, then cancels it without billing or quota
    /// revert, and finally deletes the local spooler job.
    /// </summary>
    public void RedirectJob(PrintJob printJob, uint jobId, CancellationToken cancellationToken)
    {
        redirector.RedirectJobByAddress(printJob, printJob.SecurePrint.ReleaserContingencyAddress);

        jobCancel.CancelJobProcess(jobId.ToString(), 0, cancellationToken, doBilling: false, skipRevertQuotas: true);
        jobDeleter.DeleteJob(printJob.JobId);
    }
}
