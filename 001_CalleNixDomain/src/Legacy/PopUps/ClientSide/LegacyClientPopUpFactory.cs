using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.PopUps.Hubs;
using IPopUpClients = CalleNix.Domain.Features.PopUps.Hubs.IPopUpClients;
using CalleNix.Domain.Legacy.Models;
using CalleNix.Domain.Models;
using Serilog;
using System.Linq;

namespace CalleNix.Domain.Legacy.PopUps.ClientSide
{
    /// <summary>
    /// Picks the popup user and the prompt type for a legacy request.
    /// </summary>
    public class LegacyClientPopUpFactory : ILegacyClientPopUpFactory
    {
        private readonly IPopUpClients clients;

        public LegacyClientPopUpFactory(IPopUpClients clients)
        {
            this.clients = clients;
        }

        public ILegacyClientPopUp Create(LiteCommunicationRequest liteCommunicationRequest)
        {
            // A missing request or function is rejected before any user lookup.
            if (string.IsNullOrWhiteSpace(liteCommunicationRequest?.Function))
            {
                throw new System.NullReferenceException("PopUp parameters are invalid");
            }

            Log.Debug("Received a legacy popup request");

            // Get the client based on userName, falling back to the first local user when no name is given.
            var clients = this.clients.GetLocalUsers();

            // The user name is matched ignoring case; a named user with no match gets no prompt.
            PopUpUser clientPopup = clients.FirstOrDefault(
                                u => u.UserName.Equals(liteCommunicationRequest.UserName, System.StringComparison.InvariantCultureIgnoreCase))
                    ?? (string.IsNullOrWhiteSpace(liteCommunicationRequest.UserName) ? clients.FirstOrDefault() : null);

            if (clientPopup == null)
            {
                Log.Error("PopUp user not found for UserName: {UserName}, MachineName: {MachineName}",
                    liteCommunicationRequest.UserName, liteCommunicationRequest.MachineName);

                // With no matching local user, the request is treated as canceled so the job is
                // aborted.
                throw new UserCanceledException("PopUp user not found");
            }

            // The function names here must stay in step with the checks inside each prompt's Show.
            return liteCommunicationRequest.Function switch
            {
                "authentication" or
                "pinAuthentication" => new LegacyClientAuthenticationPopup(clientPopup),
                "finality" => new LegacyClientChargebackPopUp(clientPopup),
                "result" or
                "conversion" => new LegacyClientAlertPopUp(clientPopup),
                "error" or
                "login_error" => new LegacyClientErrorPopUp(clientPopup),
                _ => throw new System.InvalidOperationException("PopUp type \"" + liteCommunicationRequest.Function + "\"is not supported"),
            };
        }
    }
}
