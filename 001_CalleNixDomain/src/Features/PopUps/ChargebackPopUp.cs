/*
 * Shows the mandatory chargeback popup and returns the user's billing answer. It throws without a
 * popup client and reuses any session-cached answer. Otherwise it builds the input from the job's
 * page counts, settings and chargeback options, then applies any title change and caches the
 * result.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.PopUps;

public class ChargebackPopUp : IChargebackPopUp
{
    public async Task<PopUpResult> Show(PrintJob job, CancellationToken cToken)
    {
        if (job.PopupUser == null)
        {
            throw new UserActionException("The chargeback PopUp is not optional and there is no PopUp client for this user");
        }

        // The cached answer is reused without any check on the job's current state.
        if (job.SessionMemory.EnabledForThisJob && job.SessionMemory.Cache.ChargebackPopUpCache != null)
        {
            return job.SessionMemory.Cache.ChargebackPopUpCache;
        }

        // Page counts are totals across copies: 3 color pages with 2 copies are sent as 6.
        // Chargeback and Aliases use nested initializers without new, which set properties on
        // objects the ChargebackPopUpInput constructor must already have created.
        ChargebackPopUpInput popUpInput = new()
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

        PopUpResult result = await job.PopupUser.CallPopUp(popUpInput, job.Settings.PopUpExpiration, false, cToken);

        job.VerifyTitleChange(result);

        if (job.SessionMemory.EnabledForThisJob)
        {

            job.SessionMemory.Cache.ChargebackPopUpCache = result;
            job.SessionMemory.Cache.UpdatePending = true;
        }

        return result;
    }
}
