/*
 * Copies the host's authentication answer onto a print job: the identity only for interactive
 * logins, then display policies, quotas and chargeback options.
 */
using System.Linq;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Authentication;

/// <summary>
/// Loads the result from user authentication.
/// </summary>
public static class HostAuthenticationResultLoader
{
    public static void LoadAuthenticationResult(this PrintJob job, HostAccessAuthenticateResultToSession authResult, bool interactiveAuth)
    {
        if (interactiveAuth)
        {
            job.UserInfo.Name = authResult.UserInfo.Logon;
            job.UserInfo.Domain = authResult.UserInfo.Domain;
            job.UserInfo.DomainType = DomainType.Network;
        }
        job.Policies.ShowCost = authResult.ShowMFDCosts;
        job.Policies.DecimalPlaces = authResult.DecimalPlaces;
        job.Quotas.Private = authResult.PrivateActualQuota;
        job.Quotas.Corporate = authResult.CorporateActualQuota;
        // The pop-up stays enabled only if it was already on for the job and the host allows
        // billing accounts.
        job.Chargeback.ChargebackPopUpEnabled = job.Chargeback.ChargebackPopUpEnabled && authResult.BillingAccountEnable;
        job.Chargeback.AllowPrivateAccounts = authResult.BillingPrivateEnable;
        job.Chargeback.AllowEmptyAccounts = authResult.AllowedEmptyAccount;
        // Keeps only the accounts the host allows. For example, job accounts 1, 2, 3 with the
        // allowed list [2, 3, 5] leaves 2 and 3.
        job.Chargeback.Accounts = job.Chargeback.Accounts.Where(a => authResult.AllowedAccounts.Contains(a.AccountID)).ToList();
        job.Chargeback.Aliases.Finality = authResult.BillingTargetDisplay;
        job.Chargeback.Aliases.Account = authResult.AccountDisplay;
        job.Chargeback.Aliases.Corporate = authResult.CorporateDisplay;
        // With neither the pop-up nor private accounts available, the user has no choice to make,
        // so billing goes to corporate.
        if (!job.Chargeback.ChargebackPopUpEnabled && !job.Chargeback.AllowPrivateAccounts)
        {
            job.Chargeback.BillingTarget = BillingTarget.Corporate;
        }
    }
}
