/*
 * Shows an error message for legacy "error" or "login_error" requests and reports whether the
 * popup finished or the user canceled. The message is ErrorMessage, or LoginError when that is
 * null, empty or whitespace. No title is shown. Expiration uses int.Parse, so a malformed value
 * throws before the popup appears.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Legacy.Models;
using CalleNix.Domain.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Legacy.PopUps.ClientSide
{
    public class LegacyClientErrorPopUp : ILegacyClientPopUp
    {
        private readonly IPopUpUser popUpUser;

        public LegacyClientErrorPopUp(IPopUpUser popUpUser)
        {
            this.popUpUser = popUpUser;
        }

        public async Task<object> Show(LiteCommunicationRequest liteCommunicationRequest, CancellationToken cancellationToken)
        {
            var popupErrorInput = new ErrorPopupInput
            {
                PopUpExpiration = int.Parse(liteCommunicationRequest.PopupExpiration) / 1000,
                JobTitle = !string.IsNullOrWhiteSpace(liteCommunicationRequest.DocName)
                    ? liteCommunicationRequest.DocName : liteCommunicationRequest.OriginalDocName,
                PrinterName = liteCommunicationRequest.PrinterName,
                ErrorMessage = !string.IsNullOrWhiteSpace(liteCommunicationRequest.ErrorMessage)
                    ? liteCommunicationRequest.ErrorMessage : liteCommunicationRequest.LoginError,
                ErrorTitle = string.Empty,
                ShowTitle = false
            };

            try
            {
                // The popup's result is not read; only whether the call returns normally or throws
                // UserCanceledException matters.
                await popUpUser.CallPopUp(
                    popupErrorInput,
                    TimeSpan.FromSeconds(popupErrorInput.PopUpExpiration),
                    false,
                    cancellationToken);

                // A normal return gives UserAction "1"; exceptions other than
                // UserCanceledException reach the caller.
                return new LiteCommunicationResponse
                {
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
