/*
 * Shows the chargeback popup in which the user picks the account that pays for the job. It sends
 * page counts, print settings, account lists and alias labels to the client. Like the other
 * mandatory popups, it throws UserActionException without a popup client, returns a cached answer
 * when session memory has one, and caches each new answer.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings.Host;
using CalleNix.Domain.Models.Settings.Printer.Media;
using System.Text.Json;

namespace CalleNix.Domain.Features.PopUps;

public class ChargebackPopUp : IChargebackPopUp
{
    public async Task<PopUpResult> Show(PrintJob job, CancellationToken cToken)
    {
        if (job.PopupUser == null)
            throw new UserActionException("The chargeback PopUp is not optional and there is no PopUp client for this user");

        if (job.SessionMemory.EnabledForThisJob && job.SessionMemory.Cache.ChargebackPopUpCache != null)
            return job.SessionMemory.Cache.ChargebackPopUpCache;

        // Page counts are per-copy counts multiplied by copies; for example, 3 color pages and 2
        // copies give ColorPages 6. The nested Chargeback and Aliases initializers have no new, so
        // they set properties on objects that ChargebackPopUpInput must already hold.
        var popUpInput = new ChargebackPopUpInput
        {
            PopUpExpiration = (int)job.Settings.PopUpExpiration.TotalSeconds,
            ColorPages = job.ColorPages * job.Copies,
            Duplex = job.Duplex,
            AllowJobTitleChange = job.Settings.AllowJobTitleChange,
            JobTitle = job.JobTitle,
            MonoPages = job.MonoPages * job.Copies,
            PaperName = job.Paper.ToString(),
            PrinterName = job.PrinterName,
            Quality = job.Quality,
            Chargeback =
            {
                Accounts = job.Chargeback.Accounts,
                Aliases =
                {
                    Account = job.Chargeback.Aliases.Account,
                    Corporate = job.Chargeback.Aliases.Corporate,
                    Finality = job.Chargeback.Aliases.Finality
                },
                AllowEmptyAccount = job.Chargeback.AllowEmptyAccounts,
                PrivateAccountsEnabled = job.Chargeback.AllowPrivateAccounts
            }
        };

        var user = await job.PopupUser.CallPopUp(popUpInput, job.Settings.PopUpExpiration, false, cToken);

        // The title change from the reply is applied to the job before the reply is cached.
        job.VerifyTitleChange(user);

        if (job.SessionMemory.EnabledForThisJob)
        {
            job.SessionMemory.Cache.ChargebackPopUpCache = user;
            job.SessionMemory.Cache.UpdatePending = true;
        }

        return user;
    }
}
