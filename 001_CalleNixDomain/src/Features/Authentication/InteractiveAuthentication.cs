/*
 * Authenticates a user interactively. It shows the authentication pop-up and sends the entered
 * credentials to the host, for up to five attempts. The error from each failed attempt is passed
 * to the next pop-up. When all five fail, it throws AuthenticationException. The cancellation
 * token is passed to both the pop-up and the host call.
 */
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Authentication
{
    public class InteractiveAuthentication : IInteractiveAuthentication
    {
        private readonly IHostHttpClient hostHttpClient;
        private readonly IAuthenticationPopUp authenticationPopUp;

        private const int InvalidLogin = 1001001;
        private const int CommunicationError = 1101001;
        public InteractiveAuthentication(IHostHttpClient hostHttpClient, IAuthenticationPopUp authenticationPopUp)
        {
            this.hostHttpClient = hostHttpClient;
            this.authenticationPopUp = authenticationPopUp;
        }

        public async Task<HostAccessAuthenticateResultToSession> Authenticate(PrintJob job, CancellationToken cToken)
        {
            // Empty on the first pass, so the first pop-up shows no error.
            string error = string.Empty;
            for (int i = 0; i < 5; i++)
            {
                string[] parameters = await this.GetParameters(job, error, cToken);
                HostAccessAuthenticateResultToSession result = await this.hostHttpClient.AuthenticateUserToSession(parameters, cToken);
                if (result.Result == HostRequestResult.Success)
                {
                    JobContext.Logger.Information("User is authenticated");
                    return result;
                }

                // Overwrites the previous error, so each pop-up shows only the latest failure.
                HandleError(result, out error);
            }

            throw new AuthenticationException("User unauthorized");
        }

        private async Task<string[]> GetParameters(PrintJob job, string error, CancellationToken cToken)
        {
            HostUserAuthentication userInfo = await this.authenticationPopUp.Show(job, error, cToken);
            // The host call takes a two-element array: an empty first element and the entered
            // credentials serialized as JSON.
            return new[] { string.Empty, JsonSerializer.Serialize(userInfo) };
        }

        private static void HandleError(HostAccessAuthenticateResultToSession result, out string error)
        {
            JobContext.Logger.Error("Authentication failed: {0}", result.ErrorDescription);
            // The two known error IDs are mapped to fixed "@@" keys. Any other ID passes the
            // host's own description on to the pop-up.
            switch (result.ErrorId)
            {
                case InvalidLogin:
                    error = "@@InvalidLogin";
                    break;
                case CommunicationError:
                    error = "@@GPVCommunicationError";
                    break;
                default:
                    error = result.ErrorDescription;
                    break;
            }
        }
    }
}
