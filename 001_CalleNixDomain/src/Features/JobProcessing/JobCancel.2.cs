/*
 * Undoes a job's effects on cancellation. Unless told to skip, it first returns the quotas
 * recorded in the job's billing cache entry and saves the updated entry. Then it either confirms
 * billing or removes the entry. Because quota reversal runs first, the reversed job is already in
 * the cache when billing is confirmed or the entry is dropped.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Features.Quotas;
using CalleNix.Domain.Legacy.Cache;

namespace CalleNix.Domain.Features.JobProcessing;

public class JobCancel(IBillingCache billingCache,
    IBillingFeature billingFeature, IReversalQuotas reversalQuotas,
    IJobLegacyCache jobLegacyCache
    ) : IJobCancel
{
    private readonly IBillingCache billingCache = billingCache;
    private readonly IBillingFeature billingFeature = billingFeature;
    private readonly IReversalQuotas reversalQuotas = reversalQuotas;
    private readonly IJobLegacyCache jobLegacyCache = jobLegacyCache;

    public async Task CancelJobProcess(string jobId, uint printedPages, CancellationToken cToken, bool doBilling = false, bool skipRevertQuotas = false)
    {
        // A blank job id cancels nothing: no quotas are returned and the billing cache is left
        // untouched.
        if (string.IsNullOrWhiteSpace(jobId))
            return;

        JobContext.Logger.Information("Canceling job");
        if (!skipRevertQuotas)
            await ReturnQuotas(jobId, printedPages, cToken);
        
        // Do billing
        if (doBilling)
            billingFeature.ConfirmBilling(jobId);
        else
            billingCache.Remove(jobId);
    }

    private async Task ReturnQuotas(string jobId, uint printedPages, CancellationToken cToken)
    {
        // Return quotas
        var job = billingCache.GetCache(jobId);
        // There is nothing to return when the job has no cache entry or no debit was recorded
        // (DebitId is 0).
        if (job is null || job.Quotas.DebitId == 0)
            return;

        // The reversal takes the printed page count and returns an updated job, which is saved
        // back so the billing step reads the reversed state.
        job = await reversalQuotas.ReturnQuotas(printedPages, job, cToken);
        billingCache.Save(job);
    }
}
