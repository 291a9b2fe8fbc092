/*
 * Retains a job locally for secure printing when the printer has a TCP/IP port that is not an
 * SMB/Samba port, the feature is enabled and the user is not exempt. The job is added to the
 * release catalog. If that succeeds, the job is kept when secure print is mandatory or when the
 * user chooses to retain it; otherwise it is removed from the catalog. A true result means the job
 * is retained.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Validators;
using CalleNix.Domain.ExternalServices.Releaser;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;
using Serilog;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public class LocalSecurePrintStep(ILocalSecurePrintPopUp localSecurePrintPopUp, ITorrelioPrintReleaser torrelioPrintReleaser,
                                  IUserExceptionValidator userExceptionValidator, IOfflineModeHandler offlineModeHandler) : ILocalSecurePrintStep
{
    public async Task<bool> ExecuteStep(PrintJob job, CancellationToken cToken)
    {
        // This is the reverse of the SMB check in CupsInteropStep, so a job handled there is never
        // retained here.
        if ((job.PrinterInfo.TcpIpPort == null) || job.PrinterInfo.Ports.Exists(p => p.Contains("//smb/")))
        {
            return false;
        }
        if (!job.SecurePrint.LocalSecurePrintEnabled)
        {
            Log.Debug("Local Secure Print is disabled");
            return false;
        }
        if (userExceptionValidator.IsUserException(job, job.SecurePrint.LocalSecurePrintUserException))
        {
            JobContext.Logger.Debug("Local secure print is disabled for user {0}@{1}", job.UserInfo.Name, job.UserInfo.Domain);
            return false;
        }
        if (job.OfflineMode && (job.Settings.ContingencyPrinterCache == CacheOptions.CacheDisabled))
        {
            // This is thrown before the try block, so the offline mode handler does not see it and
            // it reaches the caller.
            throw new OfflineLocalSecurePrintException("Local Secure Print is not allowed in the offline mode");
        }
        try
        {
            PrintJobSecurePrint securePrint = job.SecurePrint;
            LocalSecurePrintOutput localSecurePrintOutput = await torrelioPrintReleaser.AddLocalJobToCatalog(job, cToken);
            securePrint.LocalSecurePrintInfo = localSecurePrintOutput;
            if (job.SecurePrint.LocalSecurePrintInfo.Result == ReleaserRequestResult.Success)
            {
                if (await VerifyLocalSecurePrintChoice(job, cToken))
                {
                    job.SecurePrint.IsRetainedLocally = true;
                    return true;
                }
                // Reached when the user declined retention. The catalog entry is removed and the
                // method falls through to return false.
                await torrelioPrintReleaser.RemoveLocalJobFromCatalog(job, cToken);
            }
        }
        catch (Exception e)
        {
            // Handled with localSecurePrint set to true. If the handler returns, the job is not
            // retained.
            await offlineModeHandler.Handle(job, e, exceptionOnAgent: false, localSecurePrint: true, cToken: cToken);
        }
        return false;
    }
    private async Task<bool> VerifyLocalSecurePrintChoice(PrintJob job, CancellationToken cToken)
    {
        // Mandatory secure print retains the job without asking. Optional secure print asks the
        // user, and only UserAction.Retain keeps the job.
        bool maintainJobOnRelease = !job.SecurePrint.OptionalSecurePrint;
        if (!maintainJobOnRelease)
        {
            maintainJobOnRelease = await localSecurePrintPopUp.Show(job, cToken) == UserAction.Retain;
        }
        return maintainJobOnRelease;
    }
}
