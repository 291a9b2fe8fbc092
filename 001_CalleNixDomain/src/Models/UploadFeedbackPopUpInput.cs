/*
 * Holds the queue name for the upload-feedback pop-up; it must be set at creation and cannot
 * change afterwards.
 */
namespace CalleNix.Domain.Models;

#nullable disable

public class UploadFeedbackPopUpInput : PopUpInputBase
{
    public required string PrintQueueName {get;init;}

    public UploadFeedbackPopUpInput(): base(InterfaceType.UploadFeedback) {}
}
