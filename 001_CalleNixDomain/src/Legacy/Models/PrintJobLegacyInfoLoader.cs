/*
 * An extension method that copies a JobAccountingInfo onto an existing PrintJob, mapping integer
 * flags to booleans and enums and deriving the domain type, block state and toner policy. It
 * writes into the PrintJob's existing nested objects except Chargeback, which it replaces. It also
 * rewrites TargetBilling on the passed record, so the input is not left untouched.
 */
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Domain.Legacy.Models
{
    public static class PrintJobLegacyInfoLoader
    {
        public static void LoadLegacyInfo(this PrintJob printJob, JobAccountingInfo legacyJob)
        {
            // Local when MachineName equals Domain ignoring case, or when Domain starts with
            // "Local:" in any case. Otherwise the job counts as network.
            bool isForcedLocal = legacyJob.MachineName.Equals(legacyJob.Domain, StringComparison.InvariantCultureIgnoreCase) || legacyJob.Domain.StartsWith("Local:", StringComparison.InvariantCultureIgnoreCase);

            // The change is made on legacyJob itself, so the caller sees Insert afterwards, and
            // the Chargeback below is built with Insert.
            if (legacyJob.TargetBilling == (int)BillingTarget.Counter)
            {
                legacyJob.TargetBilling = (int)BillingTarget.Insert;
            }

            printJob.IsLegacy = true;

            printJob.Quotas.DebitId = legacyJob.QuotesTransactionId;
            printJob.Duplex = legacyJob.Duplex == 1;
            printJob.Quality = legacyJob.Quality;
            printJob.Paper = (PaperKind)legacyJob.Paper;
            printJob.MonoPages = legacyJob.MonoPages;
            printJob.ColorPages = legacyJob.ColorPages;
            printJob.UserInfo.Domain = legacyJob.Domain;
            printJob.UserInfo.DomainType = isForcedLocal ? DomainType.Local : DomainType.Network;
            printJob.UserInfo.Name = legacyJob.User;
            printJob.UserName = legacyJob.User;
            printJob.JobTitle = legacyJob.JobName;
            printJob.Copies = legacyJob.Copies;
            printJob.Chargeback = new PrintJobChargeback()
            {
                AccountId = legacyJob.ProjectId,
                BillingTarget = (BillingTarget)legacyJob.TargetBilling
            };

            printJob.Policies.ConvertToMono = legacyJob.MonoConversion;
            printJob.Policies.ConvertToDuplex = legacyJob.DuplexConversion;
            printJob.Policies.ApplySecurityTag = legacyJob.SecureTag;
            printJob.OriginatingHost = legacyJob.MachineName;
            printJob.Policies.CancellationId = legacyJob.CancelID;

            printJob.LastPageIsColor = legacyJob.LastPageColor == 1;
            // Needs both Blocked == 1 and CancelID > 0. The same condition drives PolicyAllowance
            // below, so the two values always agree.
            printJob.Policies.BlockReason = (legacyJob.Blocked == 1 && legacyJob.CancelID > 0) ? BlockType.BlockedByPolicy : BlockType.None;
            printJob.Language = (LanguageType)legacyJob.FileType;
            printJob.MultiUp = legacyJob.Multiup;
            printJob.OfflineMode = legacyJob.OfflineMode;
            // -1 (the default) or 0 leaves toner saving off, but SavingPercentage still receives
            // that raw value.
            printJob.Policies.SaveTonerRuleEnabled = legacyJob.EcoTonerEconomy > 0;
            printJob.Policies.SavingPercentage = legacyJob.EcoTonerEconomy;
            printJob.Policies.InjectPjlUser = legacyJob.ShouldInjectPjlUser;
            printJob.Policies.PolicyAllowance = (legacyJob.Blocked == 1 && legacyJob.CancelID > 0) ? PolicyAllowance.Denied : PolicyAllowance.Allowed;

            // Fixed to default
            printJob.Settings.EnablePrinterOfflineFallback = false;
            printJob.Settings.ReleaserOffline = false;
            printJob.Settings.ShowCostReleaserPrint = false;
            printJob.SecurePrint.OptionalSecurePrint = false;

            // A record whose ContinueJob is false, its default, becomes a legacy cancellation,
            // which stops LiteCommunicationRequest from reporting "waiting".
            printJob.IsLegacyCancellation = !legacyJob.ContinueJob;
        }
    }
}
