/*
 * Authenticates the job's user and loads the outcome into the job. It chooses interactive or
 * unattended authentication from the validator's verdict for the job. Any failure during
 * authentication or loading goes to the offline mode handler, together with the mode that was
 * attempted, instead of propagating.
 */
using CalleNix.Domain.Commons.Utils;
using CalleNix.Domain.Features.Authentication;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.JobProcessing.Steps
{
    /// <summary>
    /// Handles the authentication step of the print job process, managing both unattended and interactive authentication.
    /// </summary>
    public class AuthenticationStep : IAuthenticationStep
    {
        private readonly IAuthenticationValidator authValidator;
        private readonly IInteractiveAuthentication hostInteractiveAuthentication;
        private readonly IUnathendedAuthentication unathendedAuthentication;
        private readonly IOfflineModeHandler offlineModeHandler;

        /// <summary>
        /// Constructor.
        /// </summary>
        public AuthenticationStep(
            IAuthenticationValidator authValidator,
            IInteractiveAuthentication hostInteractiveAuthentication,
            IUnathendedAuthentication unathendedAuthentication,
            IOfflineModeHandler offlineModeHandler
        )
        {
            this.authValidator = authValidator;
            this.hostInteractiveAuthentication = hostInteractiveAuthentication;
            this.unathendedAuthentication = unathendedAuthentication;
            this.offlineModeHandler = offlineModeHandler;
        }

        /// <summary>
        /// Executes the authentication step for a given print job, using either unattended or interactive authentication.
        /// </summary>
        public async Task ExecuteStep(PrintJob job, CancellationToken cToken)
        {
            // The flag is computed outside the try so that the catch block can tell the offline
            // handler which mode was attempted.
            var interactiveAuth = authValidator.AuthenticationEnabled(job);

            try
            {
                // The result is declared nullable, and the loader receives it as it is, along with
                // the interactive flag.
                HostAccessAuthenticateResultToSession? authResult;
                if (interactiveAuth)
                {
                    authResult = await hostInteractiveAuthentication.Authenticate(job, cToken);
                }
                else
                {
                    authResult = await unathendedAuthentication.Authenticate(job, cToken);
                }

                HostAuthenticationResultLoader.LoadAuthenticationResult(job, authResult, interactiveAuth);
            }
            catch (Exception ex)
            {
                // This catch does not rethrow, so whether processing continues after a failure is
                // left to the handler.
                await offlineModeHandler.Handle(job, ex, interactiveAuth, cToken: cToken);
            }
        }
    }
}
