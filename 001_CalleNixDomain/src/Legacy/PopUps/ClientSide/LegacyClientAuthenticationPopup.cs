/*
 * Shows a user/password or PIN prompt for legacy "authentication" or "pinAuthentication" requests
 * and returns the entered credentials as a legacy response. Unlike the alert popup, expiration
 * uses int.Parse, so a missing or non-numeric PopupExpiration throws instead of defaulting. A user
 * cancel becomes UserAction "0".
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Legacy.Models;
using CalleNix.Domain.Models;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Legacy.PopUps.ClientSide
{
    public class LegacyClientAuthenticationPopup : ILegacyClientPopUp
    {
        private readonly IPopUpUser popUpUser;

        public LegacyClientAuthenticationPopup(IPopUpUser popUpUser)
        {
            this.popUpUser = popUpUser;
        }

        public async Task<object> Show(LiteCommunicationRequest liteCommunicationRequest, CancellationToken cancellationToken)
        {
            // Any other function throws NotSupportedException before the popup input is built.
            InterfaceType interfaceType = liteCommunicationRequest.Function switch
            {
                "authentication" => InterfaceType.Auth,
                "pinAuthentication" => InterfaceType.PIN,
                _ => throw new NotSupportedException("Unsupported function: " + liteCommunicationRequest.Function),
            };

            var popUpInput = new AuthPopUpInput(interfaceType)
            {
                PopUpExpiration = int.Parse(liteCommunicationRequest.PopupExpiration) / 1000,
                JobTitle = !string.IsNullOrWhiteSpace(liteCommunicationRequest.DocName)
                    ? liteCommunicationRequest.DocName : liteCommunicationRequest.OriginalDocName,
                PrinterName = liteCommunicationRequest.PrinterName,
                Domains = liteCommunicationRequest.DomainList.Split("¬").ToList(),
                Error = liteCommunicationRequest.LoginError,
            };

            try
            {
                var result = await popUpUser.CallPopUp(
                    popUpInput,
                    TimeSpan.FromSeconds(popUpInput.PopUpExpiration),
                    true,
                    cancellationToken);

                return new AuthenticationLegacyPopUpResponse
                {
                    DomainName = result.Domain,
                    UserName = result.User,
                    Password = interfaceType == InterfaceType.PIN ? result.Pin : result.Password,
                    UserAction = "1"
                };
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
    }
}
