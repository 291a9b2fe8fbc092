/*
 * Rebuilds a retained print job from its billing file and applies the release options carried by
 * the request, giving the caller a job ready to print. The billing file is consumed: it is deleted
 * right after being read.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.StaticUtils.Mappers;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;
using CalleNix.Domain.Models.SecurePrint;

namespace CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;

public class LocallyRetainedJobInfoLoader(IBillingLister billingLister, IFileSystem fs) : ILocallyRetainedJobInfoLoader
{
    public PrintJob LoadRetainedJobInfo(ReleaseJobApiInput input)
    {
        string billingFile =
            Path.Combine(ServiceDefaults.LocalSecurePrintBillingFolder, $"{input.JobId}.billing");
        PrintJob? job = billingLister.ReadBillingFromFile(billingFile);
        // A null read means there is no billing data for this id; this is reported as a
        // JobProcessException before anything is deleted.
        if (job == null)
        {
            throw new JobProcessException($"There is no retained job with id {input.JobId}");
        }

        // Once deleted, the same id can no longer be loaded, even if a later step of the release
        // fails.
        fs.DeleteFile(billingFile);

        job.SecurePrint.IsReleasedByReleaser = true;

        // Each string flag counts as true only for "true" in any letter case; any other value,
        // including an empty string, gives false.
        job.Policies.ConvertToDuplex = input.ConvertToDuplex.Equals("true", StringComparison.InvariantCultureIgnoreCase);
        job.Policies.ConvertToMono = input.ConvertToMono.Equals("true", StringComparison.InvariantCultureIgnoreCase);
        job.Policies.ApplySecurityTag = input.StampLogon.Equals("true", StringComparison.InvariantCultureIgnoreCase);
        job.Quotas.DebitId = (int)input.QuotaTransactionID;
        job.Chargeback.BillingTarget = input.TargetBilling;
        job.Chargeback.AccountId = input.TargetAccountID;
        job.Policies.SavingPercentage = input.SavingPercentage;
        job.Policies.SaveTonerRuleEnabled = input.SaveTonerRuleEnabled.Equals("true", StringComparison.InvariantCultureIgnoreCase);
        return job;
    }
}
