/*
 * Decides what happens to a print job after a server call fails. One wrapping AggregateException
 * or TaskCanceledException is unwrapped, and anything other than a timeout, HTTP or socket error
 * is rethrown. For network errors, policy and setting flags on the job then choose one outcome:
 * rethrow, an authentication error, releaser contingency, a releaser-offline prompt, or marking
 * the job offline and showing the error pop-up.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.Contingency;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings
{
    public class OfflineModeHandler : IOfflineModeHandler
    {
        public OfflineModeHandler(IErrorPopUp errorPopUp, IReleaserOfflinePopUp releaserOfflinePopUp, IReleaserContingency releaserContingency)
        {
            this.errorPopUp = errorPopUp;
            this.releaserOfflinePopUp = releaserOfflinePopUp;
            this.releaserContingency = releaserContingency;
        }

        public async Task Handle(PrintJob job, Exception ex, bool interactiveAuth, bool localSecurePrint, CancellationToken cToken)
        {
            // Only one level is unwrapped, so a wrapper nested inside another stays wrapped and is
            // rethrown below as a non-network error.
            if (ex is AggregateException || ex is TaskCanceledException)
            {
                if (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
            }
            if (ex is not TimeoutException && ex is not HttpRequestException && ex is not System.Net.Sockets.SocketException)
            {
                JobContext.Logger.Error(ex, "An error not related to network happened");

                throw ex;
            }

            if (!job.Policies.AllowOfflineMode && !localSecurePrint)
            {
                JobContext.Logger.Error("Offline mode is disabled");
                throw ex;
            }

            // With offline mode disabled, this is reached only when local secure print is on,
            // since the check above throws otherwise. An interactive login then fails with an
            // authentication error, while a non-interactive one goes on to the releaser checks.
            if (!job.Policies.AllowOfflineMode && interactiveAuth)
            {
                throw new AuthenticationException(GlobalizationConstants.OfflineModeAuth + " " + ex.Message);
            }

            if (localSecurePrint)
            {
                if (job.IsVirtualQueueJob)
                {
                    JobContext.Logger.Error("Offline mode is disabled in virtual queues");
                    throw ex;
                }
                
                if (!job.Settings.ReleaserOffline)
                {
                    JobContext.Logger.Error("Canceling this job: Connection with the TORRELIO Print Releaser is required but the connection failed. Enable the \"ReleaserOffline\" setting if you want to change this behavior");
                    throw ex;
                }

                // A positive contingency cache size runs contingency without asking the user. With
                // zero the user is asked, and declining cancels the job.
                if (job.Settings.ContingencyPrinterCache > 0)
                {
                    await releaserContingency.Execute(job, cToken);
                }
                else if (!await releaserOfflinePopUp.Show(job, cToken))
                {
                    throw new UserCanceledException();
                }
            }
            else
            {
                JobContext.Logger.Error(ex, "Entering offline mode");
                // The flag is set before the pop-up is awaited, so it stays set even if the pop-up
                // throws or is canceled.
                job.OfflineMode = true;
                await errorPopUp.Show(job, ex, cToken);
            }
        }

        private readonly IErrorPopUp errorPopUp;
        private readonly IReleaserOfflinePopUp releaserOfflinePopUp;
        private readonly IReleaserContingency releaserContingency;
    }
}
