/*
 * Shows an upload-feedback pop-up for a print job and waits for the client call to finish. This
 * pop-up is mandatory, so a job without a pop-up client throws UserActionException.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

public class UploadFeedbackPopUp : IUploadFeedbackPopUp
{
    public async Task Show(PrintJob job, CancellationToken cToken)
    {
        if (job.PopupUser == null)
            throw new UserActionException("The upload PopUp is not optional and there is no PopUp client for this user");

        var input = new UploadFeedbackPopUpInput
        {
            PrintQueueName = job.PrinterInfo.PrinterName,
            PopUpExpiration = 99999,             
            JobTitle = job.JobTitle,
            PrinterName = job.PrinterInfo.PrinterName
        };
        // The result is discarded, so only completion, cancellation or an exception matters here.
        // An expiry of 99999 seconds is about 27.8 hours.
        await job.PopupUser.CallPopUp(input, TimeSpan.FromSeconds(99999), false, cToken);
    }   
}
