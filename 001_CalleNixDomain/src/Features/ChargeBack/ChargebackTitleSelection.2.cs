/*
 * Lets a job title pick its chargeback account: a {@P:id@} marker selects that account for
 * corporate billing, if the user has it, and the marker is stripped from the title.
 */
using System.Text.RegularExpressions;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.HostModels;

namespace CalleNix.Domain.Features.ChargeBack;

/// <summary>
/// Selects a chargeback object by title matching.
/// </summary>
public partial class ChargebackTitleSelection : IChargebackTitleSelection
{
    [GeneratedRegex(@"\{@P:([0-9]+)@\}(.*)")]
    private static partial Regex ChargebackRegex();

    private Regex chargebackRx = ChargebackRegex();

    public bool Process(PrintJob job)
    {
        Match match = chargebackRx.Match(job.JobTitle);
        // Also fails when the digits overflow int, for example a 12-digit id.
        if (!match.Success || !int.TryParse(match.Groups[1].ToString(), out int accountId))
        {
            return false;
        }
        JobContext.Logger.Debug("Chargeback title pattern matched. Account Id: {0}", accountId);
        // Zero, and ids not among the user's accounts, are rejected, and the job is left
        // unchanged.
        if (accountId <= 0 || !job.Chargeback.Accounts.Exists((HostChargebackAccount a) => a.AccountID == accountId))
        {
            JobContext.Logger.Error("Account id {0} is not available for this user", accountId);
            return false;
        }
        job.Chargeback.AccountId = accountId;
        job.Chargeback.BillingTarget = BillingTarget.Corporate;
        // Text before the marker is dropped too: "x{@P:17@}Report" becomes "Report" with account
        // 17.
        job.JobTitle = match.Groups[2].ToString();
        return true;
    }
}
