/*
 * Routes finished print jobs to billing. Jobs retained by the releaser are skipped, and locally
 * retained jobs are written at once. All others wait in the billing cache until ConfirmBilling is
 * called with their ID. Confirmation takes the job out of the cache and writes it with a fresh
 * TimeAtProcessing, unless logic accounting is disabled and the job has no cancellation ID. Saving
 * and confirming share this class's own lock, so the two do not interleave.
 */
using Microsoft.Extensions.Options;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;

namespace CalleNix.Domain.Features.PrintJobBilling
{
    public class BillingFeature : IBillingFeature
    {
        private readonly IBillingCache billingCache;
        private readonly IBillingWriter billingWriter;
        private readonly IOptionsMonitor<AgentSettings> agentSettings;

        private readonly object mutex = new();

        public BillingFeature(IBillingCache billingCache, IBillingWriter billingWriter, IOptionsMonitor<AgentSettings> agentSettings)
        {
            this.billingWriter = billingWriter;
            this.agentSettings = agentSettings;
            this.billingCache = billingCache;
        }

        public void DoBilling(PrintJob printJob)
        {
            if (printJob.SecurePrint.IsRetainedByReleaser)
            {
                return;
            }

            if (printJob.SecurePrint.IsRetainedLocally)
            {
                billingWriter.WriteBilling(printJob);
                return;
            }

            lock (mutex)
            {
                billingCache.Save(printJob);
            }
        }

        public bool ConfirmBilling(string jobId)
        {
            lock (mutex)
            {
                PrintJob? job = billingCache.GetCache(jobId);

                if (job == null)
                {
                    return false;
                }

                // The job leaves the cache before any write, so a second confirmation for the same
                // ID finds nothing and returns false.
                billingCache.Remove(job.JobId);

                if (agentSettings.CurrentValue.DisableLogicAccounting && job.Policies.CancellationId == 0)
                {
                    return true;
                }

                // The writer puts this time into the file name of non-retained jobs, so the
                // billing file records the confirmation time.
                job.TimeAtProcessing = DateTime.Now;
                billingWriter.WriteBilling(job);
            }
            return true;
        }
    }
}
