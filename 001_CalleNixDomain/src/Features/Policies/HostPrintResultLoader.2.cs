/*
 * Copies a host authorization result onto a PrintJob and adjusts printer-quota balances.
 * LoadPrintResult reads only the first authorization entry and applies, in order: eco-toner
 * settings unless disabled, debit and cost figures, the policy allowance with its messages, block
 * handling and conversion actions, and finally any forced colour mode. LoadPolicyMessages clears
 * the alert list before LoadConversionInfo appends conversion alerts, so messages must be loaded
 * first. A denied job raises JobBlockedException inside LoadPolicies, so its conversion actions
 * and forced colour are not applied.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings.Host;

namespace CalleNix.Domain.Features.Policies;

public static class HostPrintResultLoader
{
    public static PrintJob LoadPrintResult(this PrintJob job, HostPrintResult hostJobAuthorization)
    {
        if (hostJobAuthorization == null || hostJobAuthorization.JobAuthorizationList.Count == 0)
        {
            throw new JobProcessException("Invalid job authorization result");
        }

        var jobAuthorization = hostJobAuthorization.JobAuthorizationList[0];

        if (!job.Settings.DisableEcoToner)
        {
            job = LoadEcoTonerInfo(job, hostJobAuthorization);
        }

        job = LoadQuotaInfo(job, jobAuthorization);
        job = LoadPolicies(job, jobAuthorization, hostJobAuthorization.JobAuthorizationStatus);
        // Forced colour runs last, so LoadConversionInfo decided on mono conversion from the page
        // counts as they were before forcing.
        job = LoadForecColor(job, hostJobAuthorization);

        return job;
    }

    public static PrintJob LoadPolicies(PrintJob job, HostJobAuthorization jobAuthorization, JobAuthorizationStatus status)
    {
        job.Policies.PolicyAllowance = jobAuthorization.PolicyAllowance;
        job.Policies.PolicyId = jobAuthorization.PolicyDeniedId;

        LoadPolicyMessages(job, jobAuthorization);
        HandleBlockReason(job, status);

        return LoadConversionInfo(job, jobAuthorization);
    }

    public static void LoadPolicyMessages(PrintJob job, HostJobAuthorization jobAuthorization)
    {
        // Earlier alerts are discarded; afterwards the list holds one policy message plus any
        // conversion alerts added later.
        job.Policies.AlertMessages.Clear();

        // A message without the default placeholder token is used as given; otherwise it is
        // replaced by the localized default for the allowance. Allowance values outside the four
        // cases add no message.
        if (!jobAuthorization.PolicyMessage.Contains("PrintPolicyDefaultAlertMessage"))
        {
            job.Policies.AlertMessages.Add(jobAuthorization.PolicyMessage);
            return;
        }

        switch (jobAuthorization.PolicyAllowance)
        {
            case PolicyAllowance.Allowed:
            case PolicyAllowance.Notify:
                job.Policies.AlertMessages.Add(Defaults.GlobalizationConstants.PrintPolicyDefaultNotifyMessage);
                break;
            case PolicyAllowance.Warning:
                job.Policies.AlertMessages.Add(Defaults.GlobalizationConstants.PrintPolicyDefaultAlertMessage);
                break;
            case PolicyAllowance.Denied:
                job.Policies.AlertMessages.Add(Defaults.GlobalizationConstants.PrintBlocked);
                break;
        }
    }

    public static PrintJob LoadQuotaInfo(PrintJob job, HostJobAuthorization hostJobAuthorization)
    {
        job.Quotas.DebitId = hostJobAuthorization.TransactionId;
        job.Quotas.MonoDiscount = hostJobAuthorization.MonoDiscount;
        job.Quotas.DuplexDiscount = hostJobAuthorization.DuplexDiscount;
        job.Quotas.DuplexMonoDiscount = hostJobAuthorization.DuplexMonoDiscount;
        job.Quotas.JobCost = hostJobAuthorization.JobCost;

        return job;
    }

    public static PrintJob LoadConversionInfo(PrintJob job, HostJobAuthorization hostJobAuthorization)
    {
        // The page total is taken once before the loop, as colour plus mono pages, not from
        // TotalPages.
        var pages = job.ColorPages + job.MonoPages;

        foreach (var action in hostJobAuthorization.PolicyActions)
        {
            // Behavior and action type are parsed case-insensitively; an entry whose behaviour or
            // type is not recognised is skipped.
            if (!Enum.TryParse(action.Action.Behavior, true, out HostPolicyBehavior behavior))
            {
                continue;
            }

            if (!Enum.TryParse(action.Action.ActionType, true, out HostActionType actionType))
            {
                continue;
            }

            // The else-if chain applies at most one branch per entry. Mono conversion needs colour
            // pages. A "Suggest" behaviour leaves the decision to the user, and any other parsed
            // behaviour converts without asking. Page counts are not changed here.
            if (job.ColorPages > 0 && actionType == HostActionType.ConvertToMono)
            {
                JobContext.Logger.Information("Mono conversion is enabled with the following behavior: {0}", action.Action.Behavior.ToString());
                job.Policies.ConvertToMono = true;
                job.Policies.MonoRequiresUserAction = behavior == HostPolicyBehavior.Suggest;
                // A Notify value above zero adds the alert that announces the conversion.
                if (action.Action.Notify > 0)
                {
                    job.Policies.AlertMessages.Add(Defaults.GlobalizationConstants.JobConvertedToMono);
                }
            }
            //Must not convert to duplex if that is a mono job
            else if (pages > 1 && !job.Duplex && actionType == HostActionType.ConvertToDuplex)
            {
                JobContext.Logger.Information("Duplex conversion is enabled with the following behavior: {0}", action.Action.Behavior.ToString());
                job.Policies.ConvertToDuplex = true;
                job.Policies.DuplexRequiresUserAction = behavior == HostPolicyBehavior.Suggest;
                if (action.Action.Notify > 0)
                {
                    job.Policies.AlertMessages.Add(Defaults.GlobalizationConstants.JobConvertedToDuplex);
                }
            }
            else if (actionType == HostActionType.ApplySecureTag && ValidateSecurityTagLang(job))
            {
                // The security tag is set only when ValidateSecurityTagLang accepts the job's
                // content.
                job.Policies.ApplySecurityTag = true;
                if (action.Action.Notify > 0)
                {
                    job.Policies.AlertMessages.Add(Defaults.GlobalizationConstants.PrintMarkEmbedded);
                }
            }
            else if (actionType == HostActionType.AuditJob)
            {
                job.Policies.AuditJob = true;
            }
        }

        return job;
    }

    private static PrintJob LoadEcoTonerInfo(PrintJob job, HostPrintResult hostJobAuthorization)
    {
        job.Policies.SavingPercentage = hostJobAuthorization.SavingPercentage;
        job.Policies.SaveTonerRuleEnabled = hostJobAuthorization.SaveTonerRuleEnabled;

        return job;
    }

    private static void HandleBlockReason(PrintJob job, JobAuthorizationStatus status)
    {
        if (job.Policies.PolicyAllowance != PolicyAllowance.Denied)
        {
            return;
        }

        // The host status is cast by its numeric value, so JobAuthorizationStatus and BlockType
        // must keep matching values.
        job.Policies.BlockReason = (BlockType)status;
        JobContext.Logger.Information("Job has been blocked for the following reason: {0}", job.Policies.BlockReason.ToString());

        // Every denied case throws; only BlockedByPolicy first records the policy id as the
        // cancellation id.
        switch (job.Policies.BlockReason)
        {
            case BlockType.InsufficientQuotas:
                throw new JobBlockedException("Job blocked due to insufficient quotas");
            case BlockType.BlockedByPolicy:
                job.Policies.CancellationId = job.Policies.PolicyId;
                throw new JobBlockedException($"Job blocked by policy with id {job.Policies.CancellationId}");
            default:
                throw new JobBlockedException("Job blocked for unknown reason");
        }
    }

    private static PrintJob LoadForecColor(PrintJob job, HostPrintResult hostPrintResult)
    {
        // Other ForceColor values leave the counts unchanged. Example: TotalPages 10 with
        // ForceMono gives 10 mono and 0 colour pages.
        switch (hostPrintResult.ForceColor)
        {
            case HostForceColor.ForceMono:
                job.MonoPages = job.TotalPages;
                job.ColorPages = 0;
                break;
            case HostForceColor.ForceColor:
                job.ColorPages = job.TotalPages;
                job.MonoPages = 0;
                break;
        }

        return job;
    }

    private static bool ValidateSecurityTagLang(PrintJob job)
    {
        // A job with a PDF document qualifies whatever its language; otherwise only the listed
        // languages do.
        if (job.PdfDocument != null)
        {
            return true;
        }

        switch (job.Language)
        {
            case Models.ParserModels.LanguageType.PCL3:
            case Models.ParserModels.LanguageType.PCL5:
            case Models.ParserModels.LanguageType.PCL6:
            case Models.ParserModels.LanguageType.EMF:
            case Models.ParserModels.LanguageType.PS:
            case Models.ParserModels.LanguageType.PCL3GUI:
            case Models.ParserModels.LanguageType.TXT_80X66:
                return true;
            default:
                return false;
        }
    }

    public static void AdjustPrinterQuotas(this PrintJob job, HostPrintResult printResult)
    {
        // Balances are changed only for printer-type quotas.
        if (job.Quotas.QuotaType != QuotaType.Printer)
        {
            return;
        }

        var quota = job.Quotas.Corporate;
        // The host balances are cast to int. Then, if the first authorization is not denied, the
        // job's own pages and cost are added back: a host PagesBalance of 100 and a 5-page job
        // give 105.
        quota.PagesBalance = (int)printResult.CorporateActualQuota.PagesBalance;
        quota.PagesMonoBalance = (int)printResult.CorporateActualQuota.PagesMonoBalance;
        quota.PagesColorBalance = (int)printResult.CorporateActualQuota.PagesColorBalance;
        quota.CostBalance = (int)printResult.CorporateActualQuota.CostBalance;

        if (printResult.JobAuthorizationList[0].PolicyAllowance != PolicyAllowance.Denied)
        {
            quota.PagesBalance += job.TotalPages;
            quota.PagesColorBalance += job.ColorPages;
            quota.PagesMonoBalance += job.MonoPages;
            quota.CostBalance += printResult.JobAuthorizationList[0].JobCost;
        }

        // Corporate and Private both receive the same adjusted quota.
        job.Quotas.Corporate = quota;
        job.Quotas.Private = quota;
    }
}
