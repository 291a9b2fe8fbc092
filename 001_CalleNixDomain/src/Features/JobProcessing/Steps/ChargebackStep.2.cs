/*
 * Chooses the account a print job is billed to when a chargeback prompt is enabled and the job is
 * online. A selection based on the job title may settle it without asking. Otherwise the popup
 * result becomes an account id and a billing target on job.Chargeback. A disallowed or empty
 * choice aborts the job with JobProcessException.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.ChargeBack;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Models;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.JobProcessing.Steps
{
    public class ChargebackStep : IChargebackStep
    {
        private readonly IChargebackPopUp chargebackPopUp;
        private readonly IChargebackTitleSelection chargebackTitleSelection;

        public ChargebackStep(IChargebackPopUp chargebackPopUp, IChargebackTitleSelection chargebackTitleSelection)
        {
            this.chargebackPopUp = chargebackPopUp;
            this.chargebackTitleSelection = chargebackTitleSelection;
        }

        public async Task ExecuteStep(PrintJob job, CancellationToken cToken)
        {
            if (!job.Chargeback.ChargebackPopUpEnabled || job.OfflineMode)
            {
                return;
            }

            // With no accounts, no popup choice could succeed unless private or empty accounts are
            // allowed, so the job fails early.
            if (job.Chargeback.Accounts.Count == 0 && !job.Chargeback.AllowPrivateAccounts && !job.Chargeback.AllowEmptyAccounts)
            {
                throw new JobProcessException("Chargeback is allowed but there is no accounts available");
            }

            // True means the title selection already settled the account, so the popup is skipped.
            if (chargebackTitleSelection.Process(job))
            {
                return;
            }

            var userAction = await chargebackPopUp.Show(job, cToken);

            if (userAction.CorporateAccount)
            {
                job.Chargeback.AccountId = GetAccountId(job, userAction);
                job.Chargeback.BillingTarget = GetBillingTarget(job);
                return;
            }

            // A private choice is accepted only when the settings allow private accounts.
            if (userAction.PrivateAccount && job.Chargeback.AllowPrivateAccounts)
            {
                job.Chargeback.AccountId = 0;
                job.Chargeback.BillingTarget = BillingTarget.Private;
                return;
            }

            // Reached when the user picked neither a corporate account nor a permitted private
            // one.
            throw new JobProcessException("Private billing is not allowed");
        }

        private static int GetAccountId(PrintJob job, PopUpResult userAction)
        {
            // An explicit numeric id wins. A non-numeric id such as "abc" falls through to the
            // lookup by code.
            if(!string.IsNullOrEmpty(userAction.AccountId) && int.TryParse(userAction.AccountId, out int accountId))
            {
                return accountId;
            }

            if (string.IsNullOrEmpty(userAction.Code))
            {
                return 0;
            }

            // The first account with a matching code wins. No match gives 0, the same as no code.
            var result = job.Chargeback.Accounts.Where(a => a.Code == userAction.Code);

            if (!result.Any())
            {
                return 0;
            }

            return result.First().AccountID;
        }

        private static BillingTarget GetBillingTarget(PrintJob job)
        {
            // Account id 0 is billed as Corporate only when empty accounts are allowed. Otherwise
            // it is still billed as Account.
            if (job.Chargeback.AllowEmptyAccounts && job.Chargeback.AccountId == 0)
            {
                return BillingTarget.Corporate;
            }

            return BillingTarget.Account;
        }
    }
}
