/*
 * Sends a job mapped to a virtual queue to that queue's remote print server instead of printing it
 * locally. ExecuteStep builds the upload from the loaded PDF, marked driverless, or else from the
 * spool file with the printer's driver. RedirectPrintJobToRemoteServer runs the parser step,
 * builds the agent input and races the upload against the upload feedback popup, which can cancel
 * it. Only a successful upload returns true. When the station is deleted or the queue is not
 * found, the queue is unmapped in the background. When the server is offline, the user may pick a
 * contingency printer; the job is then turned into a local releaser-contingency job and false is
 * returned. Other failures reach HandleError, which throws a JobProcessException with a localized
 * message key.
 */
using FluentResults;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Computer;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.Agent;
using CalleNix.Domain.Features.Contingency;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using CalleNix.Domain.Models.VirtualQueues;
using Refit;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

public class VirtualQueuesStep(
    IAgentHttpClient agentHttpClient,
    IUploadFeedbackPopUp uploadFeedbackPopUp,
    IMappedQueuesService mappedQueuesService,
    IComputerMetaDataFactory metaDataFactory,
    IOptionsMonitor<AboutSettings> aboutSettings,
    IParserStep parserStep,
    IContingencyPopUp contingencyPopUp,
    IVirtualQueuesContingencyCache virtualQueuesContingencyCache) : IVirtualQueuesStep
{
    public async Task<bool> ExecuteStep(PrintJob job, CancellationToken cToken)
    {
        // Jobs without a mapped virtual queue are left to the local path.
        if (job.MappedVirtualQueue == null) return false;
        JobContext.Logger.Debug("Redirecting print job to the public print server: {0}", job.MappedVirtualQueue.ServerAddress);
        Stream? uploadStream = null;
        var fileName = string.Empty;
        var driver = string.Empty;
        try
        {
            if (job.PdfDocument != null)
            {
                // A loaded PDF is uploaded as a PDF with the driverless marker, so no printer
                // driver name is sent.
                driver = ServiceDefaults.Driverless;
                fileName = job.JobId + ".pdf";
                uploadStream = new MemoryStream();
                await job.PdfDocument.SaveAsync(uploadStream, cToken);
                // The save leaves the stream at its end; the upload reads it from the start.
                uploadStream.Position = 0;
            }
            else
            {
                // Without a PDF, the raw spool file is uploaded together with the local printer's
                // driver name.
                driver = job.PrinterInfo.Driver;
                fileName = Path.GetFileName(job.GetSPLFileName());
                uploadStream = new FileStream(job.GetSPLFileName(), FileMode.Open);
            }

            var streamPart = new StreamPart(uploadStream, fileName);
            var result = await RedirectPrintJobToRemoteServer(job, driver, streamPart, cToken);
            if (result.IsSuccess) return true;
            // Unmapping runs without awaiting and with no cancellation, and its outcome is
            // discarded by the empty continuation. The error still falls through to HandleError,
            // which throws the matching message.
            if (result.GetError() is ErrorCodes.StationIsDeleted or ErrorCodes.VirtualQueueNotFound)
            {
                mappedQueuesService.UnmapVirtualQueue(job.MappedVirtualQueue.VirtualQueueId, CancellationToken.None).ContinueWith(_ => { });
            }
            else if (result.GetError() == ErrorCodes.VirtualQueueServerIsOffline)
            {
                // The contingency result replaces the upload result. If the user picks nothing, it
                // fails with the offline code again, so HandleError throws the offline message.
                result = await ContingencyMode(job, cToken);
                if (result.IsSuccess) return false;
            }
            HandleError(result);
            return false;
        }
        finally
        {
            uploadStream?.DisposeAsync();
        }
    }

    private async Task<Result> RedirectPrintJobToRemoteServer(PrintJob job, string driver, StreamPart streamPart, CancellationToken cToken)
    {
        parserStep.ExecuteStep(job, cToken);
        var metadata = metaDataFactory.Create();
        var agentInput = new VirtualQueuesPrintInput
        {
            DomainName = job.UserInfo.Domain,
            HostName = Environment.MachineName,
            DriverName = driver,
            JobTitle = job.JobTitle,
            UserName = job.UserName,
            MacAddress = metadata.MacAddress,
            OperationalSystem = metadata.OSVersionName,
            AgentVersion = aboutSettings.CurrentValue.Version,
            Duplex = job.Duplex,
            Copies = job.Copies
        };
        // The local source is cancelled whenever the caller's token is, so both caller
        // cancellation and a cancel from the popup stop the popup and the upload together.
        var ucs = new CancellationTokenSource();
        var cTokenEvent = cToken.Register(() => { ucs.Cancel(); });
        try
        {
            var popupTask = uploadFeedbackPopUp.Show(job, ucs.Token);
            // This continuation only logs popup faults; it runs only when the popup task faults.
            popupTask.ContinueWith(tsk =>
            {
                if (tsk.Exception != null) JobContext.Logger.Debug(tsk.Exception.InnerException, "Upload feedback popup returned");
            }, TaskContinuationOptions.OnlyOnFaulted);

            var uploadTask = agentHttpClient.UploadFile(agentInput, streamPart, job.MappedVirtualQueue.ServerAddress, job.MappedVirtualQueue.Token, ucs.Token);
            // WhenAny does not throw; the branch below checks which task ended first and how.
            await Task.WhenAny(popupTask, uploadTask);
            if (popupTask.IsFaulted)
            {
                var popupException = popupTask.Exception?.InnerException;
                // A user cancel in the popup cancels the upload, waits for it to end while logging
                // its exception, then rethrows the cancel to the caller.
                if (popupException is UserCanceledException)
                {
                    await ucs.CancelAsync();

                    try
                    {
                        await uploadTask;
                    }
                    catch (Exception ex)
                    {
                        JobContext.Logger.Debug(ex, "Upload task canceled after popup completion");
                    }

                    throw popupException;
                }

                // Any other popup failure is only logged, and the upload is still awaited to
                // completion.
                JobContext.Logger.Debug(popupException, "Upload feedback popup returned before upload completion");
            }

            return await uploadTask;
        }
        catch (UserCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            JobContext.Logger.Error(e, "Failed to send print job to the print server");
            // Unknown is not among HandleError's cases, so such failures end in the generic
            // virtual-queues message.
            return Result.Fail(new Error("")
                .WithMetadata("ErrorMessage", ErrorCodes.Unknown));
        }
        finally
        {
            await cTokenEvent.DisposeAsync();
            // Cancelling here stops a popup that may still be showing after the upload finished,
            // before the source is disposed.
            await ucs.CancelAsync();
            ucs.Dispose();

            job.PopupUser?.KillPopUps();
        }
    }

    /// <summary>
    /// Maps a failed Result's error code to a JobProcessException; every branch throws, including
    /// the default for unlisted codes.
    /// </summary>
    private static void HandleError(Result result)
    {
        var errorCode = result.GetError();
        switch (errorCode)
        {
            case ErrorCodes.VirtualQueueServerIsOffline:
                throw new JobProcessException(GlobalizationConstants.VirtualQueueServerIsOffline);
            case ErrorCodes.VirtualQueueNotFound:
                throw new JobProcessException(GlobalizationConstants.PopUpErrorVirtualQueueNotFound);
            case ErrorCodes.StationIsDeleted:
                throw new JobProcessException(GlobalizationConstants.PopUpErrorStationIsDeleted);
            case ErrorCodes.StationIsBanned:
                throw new JobProcessException(GlobalizationConstants.PopUpErrorStationIsBanned);
            case ErrorCodes.StationNotFound:
                throw new JobProcessException(GlobalizationConstants.PopUpErrorStationNotFound);
            case ErrorCodes.DriverIsMissing:
            case ErrorCodes.WrongDriver:
                var error = result.GetErrorMessage();
                // Both driver errors append the server's error message after the wrong-driver key,
                // separated by a comma and wrapped in quotes.
                throw new JobProcessException(GlobalizationConstants.PopUpErrorWrongDriver + ",'\n','" + error + "'");
            case ErrorCodes.TooManyRequests:
                throw new JobProcessException(GlobalizationConstants.PopUpErrorTooManyRequests);
            case ErrorCodes.FileSizeExceededLimits:
                throw new JobProcessException(GlobalizationConstants.PopUpErrorFileSizeExceededLimits);
            default:
                throw new JobProcessException(GlobalizationConstants.PopUpErrorGenericVirtualQueuesFailure);
        }
    }

    /// <summary>
    /// Offers cached cloud-release printers, newest first. The cap is CloudReleasePrintersCache
    /// floored at 0, so a setting of 0 or below leaves the list empty, shows no popup and fails
    /// with the offline code.
    /// </summary>
    private async Task<Result> ContingencyMode(PrintJob job, CancellationToken cToken)
    {
        var printers = virtualQueuesContingencyCache.GetCache().Values.ToList();
        printers.Sort((a, b) => b.LastUse.CompareTo(a.LastUse));
        var maxPrinter = Math.Max(0, job.Settings.CloudReleasePrintersCache);
        if (printers.Count > maxPrinter) printers.RemoveRange(maxPrinter, printers.Count - maxPrinter);
        if (printers.Count > 0)
        {
            var output = await contingencyPopUp.Show(job, GlobalizationConstants.ContingencyTitlePrinterError, printers, cToken);
            if (!string.IsNullOrWhiteSpace(output.Address))
            {
                // The job stops being a virtual-queue job and takes the same contingency fields
                // that ReleaserContingency sets, plus permission for offline mode.
                job.IsVirtualQueueJob = false;
                job.MappedVirtualQueue = null;
                job.SecurePrint.ReleaserContingencyAddress = output.Address;
                job.SecurePrint.ReleaserContingencyMode = true;
                job.Policies.AllowOfflineMode = true;
                return Result.Ok();
            }
        }
        return Result.Fail(new Error("").WithMetadata("ErrorMessage", ErrorCodes.VirtualQueueServerIsOffline));
    }
}
