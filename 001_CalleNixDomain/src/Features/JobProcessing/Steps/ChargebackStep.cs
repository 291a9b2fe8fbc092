using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.ChargeBack;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.HostModels;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.JobProcessing.Steps
{
    /// <summary>
    /// Decides which account a job is billed to, by automatic title selection or by a popup.
    /// </summary>
    public class ChargebackStep : IChargebackStep
    {
        private readonly IChargebackPopUp chargebackPopUp;
        private readonly IChargebackTitleSelection chargebackTitleSelection;

        public ChargebackStep(IChargebackPopUp chargebackPopUp, IChargebackTitleSelection chargebackTitleSelection)
        {
            this.chargebackPopUp = chargebackPopUp;
            this.chargebackTitleSelection = chargebackTitleSelection;
        }

        /// <summary>
        /// Executes the account selection step by showing a popup if account selection is permitted.<br/>
        /// If there is any chargeback title available, it will be automatically selected and the popup will not be required.
        /// </summary>
        /// <param name="job">The print job being processed.</param>
        /// <param name="cToken">Cancellation token for task control.</param>
        /// <exception cref="JobProcessException">Thrown when account selection is required but no accounts are available, or when a private account is selected and not allowed.</exception>
        public async Task ExecuteStep(PrintJob job, CancellationToken cToken)
        {
            // Skipped when the popup is off or the job is offline, leaving the chargeback fields
            // as they are.
            if (!job.Chargeback.ChargebackPopUpEnabled || job.OfflineMode)
            {
                return;
            }

            // Fails only when there is no account to choose and neither a private nor an empty
            // choice is permitted.
            if (job.Chargeback.Accounts.Count == 0 &&
                !job.Chargeback.AllowPrivateAccounts &&
                !job.Chargeback.AllowEmptyAccounts)
            {
                throw new JobProcessException("Chargeback is allowed but there is no accounts available");
            }

            // A successful automatic selection skips the popup.
            if (chargebackTitleSelection.Process(job))
            {
                return;
            }

            PopUpResult popUpResult = await chargebackPopUp.Show(job, cToken);
            if (popUpResult.CorporateAccount)
            {
                // An empty or unknown code gives account 0.
                job.Chargeback.AccountId = GetAccountId(job, popUpResult.Code);
                job.Chargeback.BillingTarget = BillingTarget.Corporate;
            }
            else if (popUpResult.PrivateAccount && job.Chargeback.AllowPrivateAccounts)
            {
                job.Chargeback.AccountId = 0;
                job.Chargeback.BillingTarget = BillingTarget.Private;
            }
            else
            {
                // Any result that is not a corporate choice or an allowed private choice ends
                // here. That includes a private choice when private accounts are off.
                throw new JobProcessException("Private billing is not allowed");
            }
        }

        private static int GetAccountId(PrintJob job, string accountCode)
        {
            if (string.IsNullOrEmpty(accountCode))
            {
                return 0;
            }

            var list = job.Chargeback.Accounts.Where(a => a.Code == accountCode);
            // With duplicate codes the first account in the list wins.
            return !list.Any() ? 0 : list.First().AccountID;
        }
    }
}
