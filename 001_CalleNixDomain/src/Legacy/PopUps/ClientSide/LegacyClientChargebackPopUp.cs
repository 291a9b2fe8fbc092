/*
 * Shows an account-selection popup for a legacy "finality" request and turns the user's choice
 * into a legacy Finality code. A corporate account gives "2" plus the matching account id, and a
 * private account gives "1" only when private billing is enabled. Any other answer throws.
 * Accounts come from ProjectList, parsed line by line. Expiration, page counts and quality use
 * int.Parse, so malformed values throw here rather than default. Show does not check Function
 * itself.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Legacy.Models;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.HostModels;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Legacy.PopUps.ClientSide
{
    public class LegacyClientChargebackPopUp : ILegacyClientPopUp
    {
        private readonly IPopUpUser popUpUser;

        public LegacyClientChargebackPopUp(IPopUpUser popUpUser)
        {
            this.popUpUser = popUpUser;
        }

        public async Task<object> Show(LiteCommunicationRequest liteCommunicationRequest, CancellationToken cancellationToken)
        {
            // Chargeback and Aliases use nested initializers without new, so they set members on
            // instances the input already holds rather than creating them.
            var popupInput = new ChargebackPopUpInput
            {
                PopUpExpiration = int.Parse(liteCommunicationRequest.PopupExpiration) / 1000,
                JobTitle = !string.IsNullOrWhiteSpace(liteCommunicationRequest.DocName)
                    ? liteCommunicationRequest.DocName : liteCommunicationRequest.OriginalDocName,
                PrinterName = liteCommunicationRequest.PrinterName,
                ColorPages = int.Parse(liteCommunicationRequest.PagesColor),
                MonoPages = int.Parse(liteCommunicationRequest.PagesMono),
                PaperName = liteCommunicationRequest.Paper,
                Quality = int.Parse(liteCommunicationRequest.JobQuality),
                AllowJobTitleChange = liteCommunicationRequest.AllowChangeJobTitle == "1",
                Duplex = liteCommunicationRequest.Duplex == "1",
                Chargeback =
                {
                    Accounts = TryParseAccounts(liteCommunicationRequest),
                    Aliases =
                    {
                        Account = liteCommunicationRequest.AccountDisplay,
                        Corporate = liteCommunicationRequest.CorporateDisplay,
                        Finality = liteCommunicationRequest.BillingTargetDisplay,
                    },
                    AllowEmptyAccount = liteCommunicationRequest.AllowedEmptyAccount == "1",
                    PrivateAccountsEnabled = liteCommunicationRequest.BillingPrivateEnable == "1",
                },
            };

            try
            {
                var popUpResult = await popUpUser.CallPopUp(
                    popupInput,
                    TimeSpan.FromSeconds(popupInput.PopUpExpiration),
                    false,
                    cancellationToken);

                var chargebackPopup = new ChargebackLegacyPopUpResponse()
                {
                    UserAction = "1",
                };

                // Corporate wins when both flags are set. ProjectID is empty when the selected
                // code is empty or not in the parsed list.
                if (popUpResult.CorporateAccount)
                {
                    chargebackPopup.ProjectID = GetAccountId(popupInput.Chargeback.Accounts, popUpResult.Code);
                    chargebackPopup.Finality = 2.ToString();
                }
                else if (popUpResult.PrivateAccount && popupInput.Chargeback.PrivateAccountsEnabled)
                {
                    chargebackPopup.Finality = 1.ToString();
                }
                else
                {
                    // This exception is not caught here, so, unlike a user cancel, it reaches the
                    // caller instead of producing a response.
                    throw new JobProcessException("Private billing is not allowed");
                }

                if (popupInput.AllowJobTitleChange && popUpResult.NewJobTitle is not null)
                {
                    chargebackPopup.NewJobTitle = popUpResult.NewJobTitle;
                }

                return chargebackPopup;
            }
            catch (UserCanceledException)
            {
                // Abort operation when user cancel printing
                return new LiteCommunicationResponse
                {
                    UserAction = "0"
                };
            }
        }

        /// <summary>
        /// Splitting on both '\r' and '\n' turns "\r\n" into an empty piece, which the whitespace
        /// check skips. Each line is "id¬code¬name", so "7¬P01¬Sales" gives AccountID 7. A line
        /// with fewer than three parts or a non-numeric id throws and is logged once, and parsing
        /// stops there, returning only the accounts added before it. Parts after the third are
        /// ignored.
        /// </summary>
        private List<HostChargebackAccount> TryParseAccounts(LiteCommunicationRequest liteCommunicationRequest)
        {
            var projects = new List<HostChargebackAccount>();

            try
            {
                var splittedProjects = liteCommunicationRequest.ProjectList.Split(new char[] { '\r', '\n' });

                foreach (var projSplit in splittedProjects)
                {
                    if (string.IsNullOrWhiteSpace(projSplit))
                    {
                        continue;
                    }

                    var v = projSplit.Split('¬');
                    projects.Add(
                        new HostChargebackAccount
                        {
                            AccountID = int.Parse(v[0]),
                            Code = v[1],
                            Name = v[2]
                        });
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get accounts");
            }

            return projects;
        }

        /// <summary>
        /// Code matching is exact and case-sensitive. With duplicate codes, the first account in
        /// list order wins, and its id is returned as a decimal string.
        /// </summary>
        private static string GetAccountId(List<HostChargebackAccount> allAccounts, string selectedCode)
        {
            if (string.IsNullOrEmpty(selectedCode))
            {
                return string.Empty;
            }

            var account = allAccounts.Where(a => a.Code == selectedCode);

            if (!account.Any())
            {
                return string.Empty;
            }

            return account.First().AccountID.ToString();
        }
    }
}
