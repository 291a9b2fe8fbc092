/*
 * Looks in a print job title for a chargeback account marker and checks that the account is one of
 * the user's chargeback accounts. On success it bills the job to that account as corporate and
 * replaces the title with the text after the marker.
 */
using CalleNix.Domain.Commons.Contexts;

using CalleNix.Domain.Models;

using Serilog;

using System.Text.RegularExpressions;

namespace CalleNix.Domain.Features.ChargeBack;

public partial class ChargebackTitleSelection : IChargebackTitleSelection
{
    private System.Text.RegularExpressions.Regex chargebackRx = ChargebackRegex();

    public bool Process(PrintJob job)
    {        
        int accountId;
       
        var match = chargebackRx.Match(job.JobTitle);
        // Example: the title "{@P:42@}Report" gives account 42 and the new title "Report". Text
        // before the marker is dropped, because only group 2 is kept. Digits too large for an int
        // fail TryParse and leave the job unchanged.
        if (!match.Success || !int.TryParse(match.Groups[1].ToString(), out accountId))
        {
            return false;
        }

        JobContext.Logger.Debug("Chargeback title pattern matched. Account Id: {0}", accountId);

        if (accountId <= 0 || !job.Chargeback.Accounts.Exists(a => a.AccountID == accountId))
        {
            JobContext.Logger.Error("Account id {0} is not available for this user", accountId);
            return false;
        }

        job.Chargeback.AccountId = accountId;
        job.Chargeback.BillingTarget = BillingTarget.Corporate;
        job.JobTitle = match.Groups[2].ToString();
        return true;
    }

    [GeneratedRegex("\\{@P:([0-9]+)@\\}(.*)")]
    private static partial Regex ChargebackRegex();
}
