/*
 * Handles spooler notifications for newly added jobs. Every job id in a notification is paused at
 * once on the caller's thread, and then each id not seen before is registered and processed on its
 * own thread. Processing waits until the job can be read and runs the job processor inside a job
 * context, unless the job is ignored. On success it confirms billing and resumes the job;
 * otherwise it cancels the job with its printed page count and deletes it. Registering ids keeps a
 * job that appears in several notifications from being processed twice.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Validators;
using CalleNix.Domain.ExternalServices.WinSpool;
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Features.PrinterMonitoring.WinSpool;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Models;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool
{
    public class WinJobNotificationProcessor : IWinJobNotificationProcessor
    {
        private readonly IJobCancel jobCancel;
        private readonly IJobProcessor jobProcessor;
        private readonly IBillingFeature billingFeature;
        private readonly IWinJobsDuplicates winJobsDuplicates;
        private readonly IJobContextManager jobContextManager;
        private readonly IWinJobSetter jobStatusSetter;
        private readonly IWinJobGetter winJobGetter;
        private readonly IJobDeleter jobDeleter;
        private readonly INetworkPortFix networkPortFix;
        private readonly IIgnoredJobValidator ignoredJobValidator;

        public WinJobNotificationProcessor(IJobCancel jobCancel, IJobProcessor jobProcessor, IBillingFeature billingFeature, 
            IWinJobsDuplicates winJobsDuplicates, IJobContextManager jobContextManager,
            IWinJobSetter jobStatusSetter, IWinJobGetter winJobGetter, IJobDeleter jobDeleter, INetworkPortFix networkPortFix,
            IIgnoredJobValidator ignoredJobValidator)
        {
            this.jobCancel = jobCancel;
            this.jobProcessor = jobProcessor;
            this.billingFeature = billingFeature;
            this.winJobsDuplicates = winJobsDuplicates;
            this.jobContextManager = jobContextManager;
            this.jobStatusSetter = jobStatusSetter;
            this.winJobGetter = winJobGetter;
            this.jobDeleter = jobDeleter;
            this.networkPortFix = networkPortFix;
            this.ignoredJobValidator = ignoredJobValidator;
        }

        public void Process(string printerName, PRINTER_CHANGE change, PRINTER_NOTIFY_INFO notifyInfo, SafeHPRINTER hPrinter, CancellationToken cToken)
        {
            // All jobs are paused before any processing thread starts, so they stay in the queue
            // while the later steps decide whether they may print; a failed pause is logged and
            // the loop goes on.
            foreach (uint id in notifyInfo.aData.Select(d => d.Id))
            {
                if (!SetJob(hPrinter, id, JOB_CONTROL.JOB_CONTROL_PAUSE))
                {
                    Serilog.Log.Error("Error pausing job {0}: {1}", id, Kernel32.GetLastError());
                };
            }

            foreach (var jobId in notifyInfo.aData.Select(d => d.Id))
            {
                // The check and the registration run one after the other on the calling thread, so
                // an id registered by an earlier notification is skipped.
                if (winJobsDuplicates.IsDuplicated(jobId)) continue;
                winJobsDuplicates.RegisterJob(jobId);
                // Each job gets its own thread; the continuation runs only when the task faults
                // and just logs, so one job's failure does not reach the caller's loop.
                new Thread(() => ProcessNewJob(jobId, cToken).ContinueWith(
                    t => Serilog.Log.Error(t.Exception, "Error processing job {0}", jobId),
                    TaskContinuationOptions.OnlyOnFaulted)).Start();
            }
        }

        public async Task ProcessNewJob(uint jobId, CancellationToken cToken)
        {
            PrintJob printJob;

            // Polls every 50 ms. The loop ends when GetJob succeeds, or when it fails and leaves
            // printJob null; a failure that still yields a job object keeps polling.
            while (true)
            {
                Thread.Sleep(TimeSpan.FromMilliseconds(50));
                if (!winJobGetter.GetJob(jobId, out printJob))
                {
                    if (printJob == null)
                        break;
                }
                else break;
            }
            await ProcessNewJob(printJob, cToken);
        }


        public async Task ProcessNewJob(PrintJob printJob, CancellationToken cToken)
        {
            // A null job comes from the polling loop giving up, and processing ends here.
            if (printJob == null) return;
            var jobId = uint.Parse(printJob.JobId);
            var result = await jobContextManager.RunOnJobContext(printJob, async () =>
            {
                JobResult result;
                // A job the validator flags counts as a success without running the processor, so
                // it is still billed and resumed.
                if (!ignoredJobValidator.ValidateJobException(printJob))
                    result = await jobProcessor.ProcessJob(printJob, cToken);
                else result = JobResult.Success;

                if (result == JobResult.Success)
                {
                    billingFeature.ConfirmBilling(printJob.JobId);
                }
                else
                {
                    var printedPages = winJobGetter.GetPrintedPages(jobId);
                    // The last argument tells the cancel step whether the job's policies carry a
                    // nonzero cancellation id.
                    jobCancel.CancelJobProcess(printJob.JobId, printedPages, cToken,
                        printJob.Policies.CancellationId != 0);
                }

                return result;
            }, cToken);

            // Deletion happens only after the job context has finished, for any result other than
            // Success.
            if (result != JobResult.Success)
            {
                jobDeleter.DeleteJob(printJob.JobId);
                return;
            }

            // Locally retained jobs return here and stay paused.
            if (printJob.SecurePrint.IsRetainedLocally) return;
            // In contingency mode the port fix is held while the job is resumed and disposed right
            // after; otherwise the using statement gets null and only the resume runs.
            using (printJob.SecurePrint.ReleaserContingencyMode
            ? networkPortFix.FixNetworkPort(printJob, printJob.SecurePrint.ReleaserContingencyAddress)
            : null)
            {
                jobStatusSetter.SetStatus(jobId, JOB_CONTROL.JOB_CONTROL_RESUME);
            }
        }
    }

}
