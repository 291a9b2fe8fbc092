/*
 * Builds and shows the alert popup that reports policy results, quota balances and optional mono
 * or duplex conversion for a print job, and can reuse an earlier answer kept in session memory.
 * Show checks for a popup client and the cache. GetPopUpInput then assembles an AlertPopUpInput
 * from the block reason, the allowance, job info, quotas (through SetupQuotas and GetQuotas),
 * conversion and the non-empty messages. CallPopUp sends that input through job.PopupUser and
 * caches the reply. ValidateNeed depends on job.CanShowAlertPopUp, which Show clears whenever a
 * popup client exists. ShowBlockAlert forces a blocking variant on a clone of the job.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings.Host;
using System.Text.Json;

namespace CalleNix.Domain.Features.PopUps;

public class AlertPopUp : IAlertPopUp
{
    public async Task<PopUpResult> Show(PrintJob job, bool includeConversion, bool forceMono, bool forceDuplex, CancellationToken cToken)
    {
        if (job.PopupUser is null)
        {
            JobContext.Logger.Debug("The alert/quota/policy popup will be skipped because the client is running on interfaceless mode");
            // Callers receive null instead of a PopUpResult in this case, so they must handle a
            // missing answer.
            return null;
        }

        //Disables for the current version because need implementation will rely on a single popup in the future
        job.CanShowAlertPopUp = false;

        // A cached answer is reused only when the job is not blocked (NotBlocked or None). A
        // blocked job goes on to a fresh popup even when an earlier answer is stored.
        if (job.SessionMemory.EnabledForThisJob && job.SessionMemory.Cache.AlertPopUpCache != null)
            if (job.Policies.BlockReason is BlockType.NotBlocked or BlockType.None)
                return job.SessionMemory.Cache.AlertPopUpCache;

        var popUpInput = GetPopUpInput(job, includeConversion, forceMono, forceDuplex);
        var user = await CallPopUp(job, popUpInput, cToken);

        return user;
    }

    /// <summary>
    /// Leaves input.Quotas and input.QuotaType unset when the selected quota is disabled or quotas
    /// are shared. Otherwise it copies the color, total, mono and money balances into the input.
    /// </summary>
    private static void SetupQuotas(PrintJob job, AlertPopUpInput input)
    {
        var quotas = GetQuotas(job);
        // Quotas are left out when they are disabled. The check reads the quota picked by
        // GetQuotas, while the Shared test below reads job.Quotas.
        if (!quotas.Enabled)
            return;

        if (job.Quotas.QuotaType == CalleNix.Domain.Models.Settings.Host.QuotaType.Shared)
        {
            JobContext.Logger.Debug("Shared quotas are enabled. The balance will be hidden in the popup");
            return;
        }

        input.Quotas = new PopUpQuotasInfo
        {
            Color = quotas.PagesColorBalance,
            Pages = quotas.PagesBalance,
            Mono = quotas.PagesMonoBalance,
            Money = quotas.CostBalance
        };

        input.QuotaType = quotas.QuotaType;
    }

    /// <summary>
    /// Offers each conversion as an optional choice only when its policy flag asks for user action.
    /// If neither flag is set, Conversion goes back to null so the input carries no conversion
    /// section.
    /// </summary>
    private static void SetupConversion(AlertPopUpInput input, PrintJob job)
    {
        input.Conversion = new PopUpConversion();

        if (job.Policies.MonoRequiresUserAction)
            input.Conversion.Mono = new PopUpConversionInfo { Optional = true };

        if (job.Policies.DuplexRequiresUserAction)
            input.Conversion.Duplex = new PopUpConversionInfo { Optional = true };

        if (input.Conversion.Mono is null && input.Conversion.Duplex is null)
            input.Conversion = null;
    }

    /// <summary>
    /// True only while the job still allows an alert popup and there is at least one non-empty
    /// alert message or a conversion that needs user action. After Show has run on a job that has a
    /// popup client, this returns false.
    /// </summary>
    public bool ValidateNeed(PrintJob job)
    {
        if (!job.CanShowAlertPopUp)
            return false;

        return job.Policies.AlertMessages.Exists(s => !string.IsNullOrEmpty(s))
                || job.Policies.MonoRequiresUserAction
                || job.Policies.DuplexRequiresUserAction;
    }

    private static AlertPopUpInput GetPopUpInput(PrintJob job, bool includeConversion, bool forceMono, bool forceDuplex)
    {
        var input = new AlertPopUpInput
        {
            BlockType = job.Policies.BlockReason,
            PopUpExpiration = (int)job.Settings.PopUpExpiration.TotalSeconds,
        };

        // Allowed or Notify gives the Notify icon. Failing that, NotBlocked gives Warning. In both
        // cases the title-change setting is passed on. InsufficientQuotas or BlockedByPolicy gives
        // the Block icon with no title change. Any other combination leaves the icon and the title
        // permission at their defaults.
        if (job.Policies.PolicyAllowance is PolicyAllowance.Allowed or PolicyAllowance.Notify)
        {
            input.AllowJobTitleChange = job.Settings.AllowJobTitleChange;
            input.AlertIcon = AlertMessageIcon.Notify;
        }
        else if (job.Policies.BlockReason is BlockType.NotBlocked)
        {
            input.AllowJobTitleChange = job.Settings.AllowJobTitleChange;
            input.AlertIcon = AlertMessageIcon.Warning;
        }
        else if (job.Policies.BlockReason is BlockType.InsufficientQuotas or BlockType.BlockedByPolicy)
            input.AlertIcon = AlertMessageIcon.Block;

        input.LoadJobInfo(job, forceMono, forceDuplex);
        SetupQuotas(job, input);

        if (includeConversion)
            SetupConversion(input, job);

        // Messages are appended first, and then every null or empty entry is removed from the
        // whole list.
        input.AlertMessages.AddRange(job.Policies.AlertMessages);
        input.AlertMessages.RemoveAll((a) => string.IsNullOrEmpty(a));

        return input;
    }

    /// <summary>
    /// The Printer quota type always uses the Corporate quota. Otherwise the billing target
    /// decides: a Private target gives the Private quota and any other target gives Corporate.
    /// </summary>
    private static HostQuota GetQuotas(PrintJob job)
    {
        if (job.Quotas.QuotaType is QuotaType.Printer)
            return job.Quotas.Corporate;

        return job.Chargeback.BillingTarget is BillingTarget.Private ? job.Quotas.Private : job.Quotas.Corporate;
    }

    private async Task<PopUpResult> CallPopUp(PrintJob job, AlertPopUpInput popUpInput, CancellationToken cToken)
    {
        var popupTask = job.PopupUser.CallPopUp(popUpInput, job.Settings.PopUpExpiration, false, cToken);

        // The continuation rethrows the inner exception so callers see the original exception type
        // rather than an AggregateException. WaitAsync lets cToken end the wait.
        await popupTask
            .ContinueWith(result =>
            {
                if (popupTask.IsFaulted)
                {
                    // When the user cancels a NotBlocked popup that is not just a Notify, the
                    // policy id is recorded as the cancellation id before the exception is
                    // rethrown.
                    if (popupTask.Exception.InnerException is UserCanceledException && popUpInput.BlockType is BlockType.NotBlocked
                        && job.Policies.PolicyAllowance != PolicyAllowance.Notify)

                        job.Policies.CancellationId = job.Policies.PolicyId;

                    throw popupTask.Exception.InnerException;
                }
            })
            .WaitAsync(cToken);

        // The task is read only after the continuation has ruled out a faulted popup task.
        var result = popupTask.Result;

        job.VerifyTitleChange(result);

        // The reply is stored and marked pending only after the title change from it has been
        // applied.
        if (job.SessionMemory.EnabledForThisJob)
        {
            job.SessionMemory.Cache.AlertPopUpCache = result;
            job.SessionMemory.Cache.UpdatePending = true;
        }

        return result;
    }

    /// <summary>
    /// The forced Denied, BlockedByPolicy and default-message values are set on the object returned
    /// by job.Clone(), not on job. Every exception, cancellation included, is swallowed. The real
    /// job is then marked so that no further alert popup is shown.
    /// </summary>
    public async Task ShowBlockAlert(PrintJob job, CancellationToken cToken)
    {
        try
        {
            var pj = (PrintJob)job.Clone();

            if (pj.Policies.AlertMessages.Count == 0)
                pj.Policies.AlertMessages.Add(Domain.Defaults.GlobalizationConstants.PrintBlocked);

            pj.Policies.PolicyAllowance = PolicyAllowance.Denied;
            pj.Policies.BlockReason = BlockType.BlockedByPolicy;
            pj.CanShowAlertPopUp = true;
            await Show(pj, false, false, false, cToken);
        }
        catch (Exception)
        {
            //ignored
        }

        job.CanShowAlertPopUp = false;
    }
}
