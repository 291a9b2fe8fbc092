/*
 * Turns a job failure into a popup that tells the job's user the print was canceled. GetError maps
 * the exception type to a message key, a title flag and the printer label. Show sends that input
 * and swallows every failure, including the UserCanceledException that CallPopUp raises for
 * answers other than Ok or Retain. Reporting an error therefore never adds a second one.
 */
namespace CalleNix.Domain.Features.PopUps
{
    using System.Net.Http;
    using System.Net.Sockets;
    using System.Threading;
    using CalleNix.Domain.Commons.Exceptions;
    using CalleNix.Domain.Models;

    public class ErrorPopUp : IErrorPopUp
    {
        public async Task Show(PrintJob job, Exception ex, CancellationToken cToken)
        {
            // Without a connected popup client there is no one to tell, so the error is dropped
            // without a message.
            if (job.PopupUser == null)
            {
                return;
            }
            try
            {
                ErrorPopupInput input = GetError(job, ex);

                input.PopUpExpiration = 99999; // sets 99999 seconds or 27 hours
                // The wait limit comes from the job settings, not from the PopUpExpiration value
                // set just above.
                await job.PopupUser.CallPopUp(input, job.Settings.PopUpExpiration, false, cToken);
            }
            catch (Exception)
            {
            }
        }

        private static ErrorPopupInput GetError(PrintJob job, Exception ex)
        {
            bool showTitle = true;

            switch (ex)
            {
                // Only one level is unwrapped, and only when an inner exception exists, so an
                // AggregateException that wraps a SocketException is mapped as a network error.
                case AggregateException { InnerException: { } inner }:
                    ex = inner;
                    break;
            }

            switch (ex)
            {
                case HttpRequestException:
                case SocketException:
                {
                    string errorMsg;
                    // In offline mode a network failure is reported as an offline job with no
                    // title shown. Otherwise it is reported as a canceled offline job with the
                    // title shown.
                    if (job.OfflineMode)
                    {
                        errorMsg = "@@PrintJobOffline";
                        showTitle = false;
                    }
                    else
                    {
                        errorMsg = "@@OfflinePrintJobCanceled";
                    }
                    return new ErrorPopupInput
                    {
                        ErrorMessage = errorMsg,
                        ErrorTitle = "@@PrintCanceled",
                        JobTitle = job.JobTitle,
                        PrinterName = job.PrinterInfo.PrinterName,
                        ShowTitle = showTitle
                    };
                }
                case OfflineLocalSecurePrintException:
                    return new ErrorPopupInput
                    {
                        ErrorMessage = "@@LocalSecurePrintNotAllowed",
                        ErrorTitle = "@@PrintCanceled",
                        JobTitle = job.JobTitle,
                        PrinterName = job.PrinterInfo.PrinterName,
                        ShowTitle = true
                    };
                case AuthenticationException:
                    return new ErrorPopupInput
                    {
                        ErrorMessage = "@@UserUnauthorized",
                        ErrorTitle = "@@PrintCanceled",
                        JobTitle = job.JobTitle,
                        PrinterName = job.PrinterInfo.PrinterName,
                        ShowTitle = true
                    };
                case UriFormatException:
                    return new ErrorPopupInput
                    {
                        ErrorMessage = "@@InvalidUri",
                        ErrorTitle = "@@PrintCanceled",
                        JobTitle = job.JobTitle,
                        PrinterName = job.PrinterInfo.PrinterName,
                        ShowTitle = true
                    };
                // The job title is left out and the printer is labelled by its TCP/IP address when
                // it has one, since the failure is about reaching that printer.
                case ConnectionTestCanceledException:
                    return new ErrorPopupInput
                    {
                        ErrorMessage = "@@ConnectionTestCancellationReason",
                        ErrorTitle = "@@PrintCanceled",
                        JobTitle = null,
                        PrinterName = job.PrinterInfo.TcpIpPort?.Ip ?? job.PrinterInfo.PrinterName,
                        ShowTitle = true
                    };
                // Only TaskCanceledException is matched here. Any other OperationCanceledException
                // falls through to the default case.
                case TaskCanceledException:
                    return new ErrorPopupInput
                    {
                        ErrorMessage = "@@PrintCanceled",
                        ErrorTitle = "@@PrintCanceled",
                        JobTitle = job.JobTitle,
                        PrinterName = job.PrinterInfo.PrinterName,
                        ShowTitle = true
                    };
                // Unmapped exceptions show their raw Message rather than a "@@" key, with the same
                // address-first printer label as the connection-test case.
                default:
                    return new ErrorPopupInput
                    {
                        ErrorMessage = ex.Message,
                        ErrorTitle = "@@PrintCanceled",
                        JobTitle = null,
                        PrinterName = job.PrinterInfo.TcpIpPort?.Ip ?? job.PrinterInfo.PrinterName,
                        ShowTitle = true
                    };
            }
        }
    }
}
