/*
 * Authenticates a print job interactively or unattended, as the validator decides for that job,
 * then loads the resulting session into the job. A failure in either path, or in loading the
 * result, is passed to the offline-mode handler together with the interactive flag instead of
 * leaving this method directly.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.Authentication;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.JobProcessing.Steps
{
    public class AuthenticationStep : IAuthenticationStep
    {
        private readonly IAuthenticationValidator authValidator;
        private readonly IInteractiveAuthentication hostInteractiveAuthentication;
        private readonly IUnathendedAuthentication unathendedAuthentication;
        private readonly IOfflineModeHandler offlineModeHandler;

        public AuthenticationStep(IAuthenticationValidator authValidator, IInteractiveAuthentication hostInteractiveAuthentication, IUnathendedAuthentication unathendedAuthentication, IOfflineModeHandler offlineModeHandler)
        {
            this.authValidator = authValidator;
            this.hostInteractiveAuthentication = hostInteractiveAuthentication;
            this.unathendedAuthentication = unathendedAuthentication;
            this.offlineModeHandler = offlineModeHandler;
        }

        public async Task ExecuteStep(PrintJob job, CancellationToken cToken)
        {
            // Evaluated before the try so that the catch can still pass the flag to the offline
            // handler.
            var interactiveAuth = authValidator.AuthenticationEnabled(job);

            try
            {
                HostAccessAuthenticateResultToSession authResult;

                if (interactiveAuth)
                {
                    authResult = await hostInteractiveAuthentication.Authenticate(job, cToken);
                }
                else
                {
                    authResult = await unathendedAuthentication.Authenticate(job, cToken);
                }

                // The interactive flag goes along with the result, so loading can tell which path
                // produced it.
                HostAuthenticationResultLoader.LoadAuthenticationResult(job, authResult, interactiveAuth);
            }
            catch (Exception e)
            {
                // This step doesn't rethrow. What happens next to the job is decided inside the
                // handler.
                await this.offlineModeHandler.Handle(job, e, interactiveAuth, false, cToken);
            }
        }
    }
}
