/*
 * Builds and shows the alert, quota and policy popup for a print job and returns the user's
 * answer, or null when the job has no popup client. Show clears the job's CanShowAlertPopUp flag
 * and reuses a session-cached answer for unblocked jobs. Otherwise it builds the input in
 * GetPopUpInput and passes it to CallPopUp, which awaits the client, records policy cancellations
 * and caches the answer. ValidateNeed tells callers whether a popup is needed, and ShowBlockAlert
 * runs Show on a cloned job that has been forced into a blocked state.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings.Host;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.PopUps;

public class AlertPopUp : IAlertPopUp
{
    public async Task<PopUpResult> Show(PrintJob job, bool includeConversion, bool forceMono, bool forceDuplex, CancellationToken cToken)
    {
        if (job.PopupUser == null)
        {
            JobContext.Logger.Debug("The alert/quota/policy popup will be skipped because the client is running on interfaceless mode");
            return null;
        }

        // Cleared before the cache check, so from here on ValidateNeed reports false for this job
        // unless the flag is set again.
        job.CanShowAlertPopUp = false;

        if (job.SessionMemory.EnabledForThisJob && job.SessionMemory.Cache.AlertPopUpCache != null)
        {
            // A cached answer is reused only when the block reason is unset or None, so a blocked
            // job always gets a fresh popup.
            if (job.Policies.BlockReason == default || job.Policies.BlockReason == BlockType.None)
            {
                return job.SessionMemory.Cache.AlertPopUpCache;
            }
        }

        AlertPopUpInput popUpInput = GetPopUpInput(job, includeConversion, forceMono, forceDuplex);

        return await CallPopUp(job, popUpInput, cToken);
    }

    private static void SetupQuotas(PrintJob job, AlertPopUpInput input)
    {
        HostQuota quotas = GetQuotas(job);

        if (!quotas.Enabled)
        {
            return;
        }

        if (job.Quotas.QuotaType == QuotaType.Shared)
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
    /// Both choices are marked optional, and Conversion goes back to null when neither policy needs
    /// user action.
    /// </summary>
    private static void SetupConversion(AlertPopUpInput input, PrintJob job)
    {
        input.Conversion = new PopUpConversion();

        if (job.Policies.MonoRequiresUserAction)
        {
            input.Conversion.Mono = new PopUpConversionInfo { Optional = true };
        }

        if (job.Policies.DuplexRequiresUserAction)
        {
            input.Conversion.Duplex = new PopUpConversionInfo { Optional = true };
        }

        if (input.Conversion.Mono == null && input.Conversion.Duplex == null)
        {
            input.Conversion = null;
        }
    }

    public bool ValidateNeed(PrintJob job)
    {
        if (!job.CanShowAlertPopUp) return false;

        return job.Policies.AlertMessages.Exists(s => !string.IsNullOrEmpty(s))
            || job.Policies.MonoRequiresUserAction
            || job.Policies.DuplexRequiresUserAction;
    }

    private static AlertPopUpInput GetPopUpInput(PrintJob job, bool includeConversion, bool forceMono, bool forceDuplex)
    {
        // Expiration is sent in whole seconds and the fraction is dropped, so a 90.7 s setting
        // becomes 90.
        AlertPopUpInput popUpInput = new()
        {
            BlockType = job.Policies.BlockReason,
            PopUpExpiration = (int)job.Settings.PopUpExpiration.TotalSeconds,
        };

        // An unset or Notify allowance gives the Notify icon. Any other allowance with no block
        // reason gives Warning. InsufficientQuotas or BlockedByPolicy gives Block and leaves
        // AllowJobTitleChange untouched. Any other block reason sets no icon.
        if (job.Policies.PolicyAllowance == default || job.Policies.PolicyAllowance == PolicyAllowance.Notify)
        {
            popUpInput.AllowJobTitleChange = job.Settings.AllowJobTitleChange;
            popUpInput.AlertIcon = AlertMessageIcon.Notify;
        }
        else if (job.Policies.BlockReason == default)
        {
            popUpInput.AllowJobTitleChange = job.Settings.AllowJobTitleChange;
            popUpInput.AlertIcon = AlertMessageIcon.Warning;
        }
        else if (job.Policies.BlockReason == BlockType.InsufficientQuotas || job.Policies.BlockReason == BlockType.BlockedByPolicy)
        {
            popUpInput.AlertIcon = AlertMessageIcon.Block;
        }

        popUpInput.LoadJobInfo(job, forceMono, forceDuplex);

        SetupQuotas(job, popUpInput);

        if (includeConversion)
        {
            SetupConversion(popUpInput, job);
        }

        popUpInput.AlertMessages.AddRange(job.Policies.AlertMessages);

        popUpInput.AlertMessages.RemoveAll(a => string.IsNullOrEmpty(a));

        return popUpInput;
    }

    /// <summary>
    /// Printer-level quotas, or any billing target other than Private, use the corporate balance.
    /// Only a private billing target under a non-printer quota type uses the private balance.
    /// </summary>
    private static HostQuota GetQuotas(PrintJob job)
    {
        return job.Quotas.QuotaType == QuotaType.Printer
            ? job.Quotas.Corporate
            : job.Chargeback.BillingTarget != BillingTarget.Private
            ? job.Quotas.Corporate
            : job.Quotas.Private;
    }

    private async Task<PopUpResult> CallPopUp(PrintJob job, AlertPopUpInput popUpInput, CancellationToken cToken)
    {
        var popupTask = job.PopupUser.CallPopUp(popUpInput, job.Settings.PopUpExpiration, false, cToken);

        // The continuation runs whatever the popup's outcome. Throwing inside it faults the
        // continuation, so the await rethrows the popup's inner exception, and WaitAsync lets the
        // token end the wait early.
        await popupTask.ContinueWith(result =>
        {
            if (popupTask.IsFaulted)
            {
                // A user cancel on an unblocked job whose allowance is not Notify is recorded by
                // copying PolicyId into CancellationId before the exception is rethrown.
                if (popupTask.Exception.InnerException is UserCanceledException && popUpInput.BlockType == default && job.Policies.PolicyAllowance != PolicyAllowance.Notify)
                {
                    job.Policies.CancellationId = job.Policies.PolicyId;
                }

                throw popupTask.Exception.InnerException;
            }
        }).WaitAsync(cToken);

        PopUpResult result = popupTask.Result;
        job.VerifyTitleChange(result);

        if (job.SessionMemory.EnabledForThisJob)
        {
            job.SessionMemory.Cache.AlertPopUpCache = result;
            job.SessionMemory.Cache.UpdatePending = true;
        }

        return result;
    }

    public async Task ShowBlockAlert(PrintJob job, CancellationToken cToken)
    {
        try
        {
            // Works on a clone so that forcing a Denied allowance and BlockedByPolicy leaves the
            // real job's policies unchanged.
            PrintJob j = (PrintJob)job.Clone();

            if (j.Policies.AlertMessages.Count == 0)
            {
                j.Policies.AlertMessages.Add("@@PrintBlocked");
            }

            j.Policies.PolicyAllowance = PolicyAllowance.Denied;
            j.Policies.BlockReason = BlockType.BlockedByPolicy;
            j.CanShowAlertPopUp = true;

            await Show(job: j, includeConversion: false, forceMono: false, forceDuplex: false, cToken: cToken);
        }
        catch (Exception)
        {
            //ignored
        }

        // Any failure, including cancellation, is swallowed, and the real job's flag is always
        // cleared afterwards.
        job.CanShowAlertPopUp = false;
    }
}
