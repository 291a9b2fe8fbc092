/*
 * Holds a print job locally for secure release instead of printing it at once. This applies when
 * the printer is a network printer not on a Samba port, the feature is on and the user isn't
 * exempt. The job gets a random retention id and is added to the releaser catalog. It stays there
 * only if secure print is mandatory or the user picks Retain; otherwise it is taken out of the
 * catalog again. ExecuteStep returns true only when the job ends up retained.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Validators;
using CalleNix.Domain.ExternalServices.Releaser;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;
using Serilog;
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.JobProcessing.Steps
{
    public class LocalSecurePrintStep : ILocalSecurePrintStep
    {
        private readonly ILocalSecurePrintPopUp localSecurePrintPopUp;
        private readonly ITorrelioPrintReleaser torrelioPrintReleaser;
        private readonly IUserExceptionValidator userExceptionValidator;
        private readonly IOfflineModeHandler offlineModeHandler;

        public LocalSecurePrintStep(ILocalSecurePrintPopUp localSecurePrintPopUp,
            ITorrelioPrintReleaser torrelioPrintReleaser,
            IUserExceptionValidator userExceptionValidator,
            IOfflineModeHandler offlineModeHandler)
        {
            this.localSecurePrintPopUp = localSecurePrintPopUp;
            this.torrelioPrintReleaser = torrelioPrintReleaser;
            this.userExceptionValidator = userExceptionValidator;
            this.offlineModeHandler = offlineModeHandler;
        }

        public async Task<bool> ExecuteStep(PrintJob job, CancellationToken cToken)
        {
            // Local retention applies only to network printers that are not on a Samba port.
            if (!job.PrinterInfo.HasNetworkPort ||
                job.PrinterInfo.IsSambaPrinter)
            {
                return false;
            }

            if (!job.SecurePrint.LocalSecurePrintEnabled)
            {
                Log.Debug("Local Secure Print is disabled");
                return false;
            }

            if (this.userExceptionValidator.IsUserException(job, job.SecurePrint.LocalSecurePrintUserException))
            {
                JobContext.Logger.Debug("Local secure print is disabled for user {0}@{1}", job.UserInfo.Name, job.UserInfo.Domain);
                return false;
            }

            // An offline job may be retained only when a contingency printer cache is configured.
            // This exception is thrown outside the try, so the offline handler never receives it.
            if (job.OfflineMode && job.Settings.ContingencyPrinterCache == 0)
            {
                throw new OfflineLocalSecurePrintException("Local Secure Print is not allowed in the offline mode");
            }

            try
            {
                // Each call draws a new random id below the given bound. The catalog entry is
                // added under this id.
                job.SecurePrint.LocalRetentionId = RandomNumberGenerator.GetInt32(214748364).ToString();
                job.SecurePrint.LocalSecurePrintInfo = await this.torrelioPrintReleaser.AddLocalJobToCatalog(job, cToken);

                // Any other catalog result leaves the job unretained, and the method returns
                // false.
                if (job.SecurePrint.LocalSecurePrintInfo.Result == Models.ReleaserModels.ReleaserRequestResult.Success)
                {
                    if (await VerifyLocalSecurePrintChoice(job, cToken))
                    {
                        job.SecurePrint.IsRetainedLocally = true;
                        return true;
                    }

                    // The user declined, so the catalog entry added above is withdrawn before
                    // returning false.
                    await this.torrelioPrintReleaser.RemoveLocalJobFromCatalog(job, cToken);
                }
            }
            catch (Exception e)
            {
                // Failures in the catalog calls or the popup go to the offline handler. If the
                // handler returns, the job counts as not retained.
                await this.offlineModeHandler.Handle(job, e, false, true, cToken);
            }

            return false;
        }

        private async Task<bool> VerifyLocalSecurePrintChoice(PrintJob job, CancellationToken cToken)
        {
            // Mandatory secure print retains the job without asking. Only optional secure print
            // shows the popup.
            var retainChoice = !job.SecurePrint.OptionalSecurePrint;

            if (!retainChoice)
            {
                retainChoice = await this.localSecurePrintPopUp.Show(job, cToken) == UserAction.Retain;
            }

            return retainChoice;
        }
    }
}
