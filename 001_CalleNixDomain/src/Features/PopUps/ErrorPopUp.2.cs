/*
 * Shows the user why a print job was cancelled by mapping the exception to a localized message.
 * Show does nothing without a popup client and swallows every failure, so reporting an error never
 * raises a new one. GetError unwraps one level of AggregateException and then checks exception
 * types in order, and the first match wins. Unmatched types show the exception's own message with
 * no job title.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using System.Net.Sockets;
using System.Text.Json;

namespace CalleNix.Domain.Features.PopUps;

public class ErrorPopUp : IErrorPopUp
{
    public async Task Show(PrintJob job, Exception ex, CancellationToken cToken)
    {
        if (job.PopupUser == null)
            return;

        try
        {
            var input = GetError(job, ex);
            // The expiration sent to the client is fixed at 99999, while the wait applied by
            // CallPopUp is the job's PopUpExpiration setting plus one second.
            input.PopUpExpiration = 99999;

            await job.PopupUser.CallPopUp(input, job.Settings.PopUpExpiration, false, cToken);
        }
        catch (Exception)
        {
            //ignored
        }
    }

    private static ErrorPopupInput GetError(PrintJob job, Exception ex)
    {
        var showTitle = true;

        // Only one level is unwrapped. An AggregateException without an inner exception falls
        // through to the generic case and shows its own message.
        if (ex is AggregateException && ex.InnerException != null)
            ex = ex.InnerException;

        // For network failures in offline mode, the PrintJobOffline message is shown with the
        // title hidden. Otherwise OfflinePrintJobCanceled is shown with the title.
        if (ex is HttpRequestException or SocketException)
        {
            string errMsg;

            if (job.OfflineMode)
            {
                errMsg = GlobalizationConstants.PrintJobOffline;
                showTitle = false;
            }
            else
                errMsg = GlobalizationConstants.OfflinePrintJobCanceled;

            return new ErrorPopupInput
            {
                ErrorMessage = errMsg,
                ErrorTitle = GlobalizationConstants.PrintCanceled,
                JobTitle = job.JobTitle,
                PrinterName = job.PrinterInfo.PrinterName,
                ShowTitle = showTitle
            };
        }

        if (ex is OfflineLocalSecurePrintException)
            return new ErrorPopupInput
            {
                ErrorMessage = GlobalizationConstants.LocalSecurePrintNotAllowed,
                ErrorTitle = GlobalizationConstants.PrintCanceled,
                JobTitle = job.JobTitle,
                PrinterName = job.PrinterInfo.PrinterName,
                ShowTitle = true
            };

        if (ex is AuthenticationException)
            return new ErrorPopupInput
            {
                ErrorMessage = GlobalizationConstants.UserUnauthorized,
                ErrorTitle = GlobalizationConstants.PrintCanceled,
                JobTitle = job.JobTitle,
                PrinterName = job.PrinterInfo.PrinterName,
                ShowTitle = true
            };

        if (ex is UriFormatException)
            return new ErrorPopupInput
            {
                ErrorMessage = GlobalizationConstants.InvalidUri,
                ErrorTitle = GlobalizationConstants.PrintCanceled,
                JobTitle = job.JobTitle,
                PrinterName = job.PrinterInfo.PrinterName,
                ShowTitle = true
            };

        // The job title is left out, and PrinterName shows the network address whenever the
        // printer has a network port.
        if (ex is ConnectionTestCanceledException)
            return new ErrorPopupInput
            {
                ErrorMessage = GlobalizationConstants.ConnectionTestCancellationReason,
                ErrorTitle = GlobalizationConstants.PrintCanceled,
                JobTitle = null,
                PrinterName = job.PrinterInfo.HasNetworkPort ? job.PrinterInfo.NetworkAddress : job.PrinterInfo.PrinterName,
                ShowTitle = true
            };

        if (ex is TaskCanceledException)
            return new ErrorPopupInput
            {
                ErrorMessage = GlobalizationConstants.PrintCanceled,
                ErrorTitle = GlobalizationConstants.PrintCanceled,
                JobTitle = job.JobTitle,
                PrinterName = job.PrinterInfo.PrinterName,
                ShowTitle = true
            };

        // Fallback for any other exception: the raw exception message is shown with the
        // PrintCanceled title.
        return new ErrorPopupInput
        {
            ErrorMessage = ex.Message,
            ErrorTitle = GlobalizationConstants.PrintCanceled,
            JobTitle = null,
            PrinterName = job.PrinterInfo.PrinterName,
            ShowTitle = true
        };
    }
}
