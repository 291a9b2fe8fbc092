/*
 * Cancels a job by giving back quota through its billing cache entry, then either confirms its
 * billing or discards the cached billing data. Quota reversal comes first because it reads and
 * rewrites the cache entry that the billing branch then consumes or removes.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Features.Quotas;

namespace CalleNix.Domain.Features.JobProcessing
{
    /// <summary>
    /// Handles job cancellation.
    /// </summary>
    public class JobCancel : IJobCancel
    {
        private readonly IBillingCache billingCache;
        private readonly IBillingFeature billingFeature;
        private readonly IReversalQuotas reversalQuotas;

        public JobCancel(
            IBillingCache billingCache,
            IBillingFeature billingFeature,
            IReversalQuotas reversalQuotas
        )
        {
            this.billingCache = billingCache;
            this.billingFeature = billingFeature;
            this.reversalQuotas = reversalQuotas;
        }

        /// <summary>
        /// Processes the cancellation of a job.
        /// </summary>
        /// <param name="jobId">The job to be canceled</param>
        /// <param name="printedPages">The number of printed pages before the job was canceled</param>
        public async Task CancelJobProcess(string jobId, uint printedPages, CancellationToken cToken, bool doBilling = false)
        {
            // A blank or whitespace job id ends the call before any logging, quota return or
            // billing.
            if (string.IsNullOrWhiteSpace(jobId))
            {
                return;
            }

            JobContext.Logger.Information("Canceling job");

            // This must run before the removal below, because ReturnQuotas looks the job up in the
            // billing cache and would find nothing afterwards.
            await ReturnQuotas(jobId, printedPages, cToken);
            if (doBilling)
            {
                billingFeature.ConfirmBilling(jobId);
            }
            else
            {
                billingCache.Remove(jobId);
            }
        }

        private async Task ReturnQuotas(string jobId, uint printedPages, CancellationToken cToken)
        {
            var job = billingCache.GetCache(jobId);
            // With no cached entry there is no quota to return, but the caller still goes on to
            // its billing branch.
            if (job == null)
            {
                return;
            }

            job = await reversalQuotas.ReturnQuotas(printedPages, job, cToken);

            billingCache.Save(job);
        }
    }
}
