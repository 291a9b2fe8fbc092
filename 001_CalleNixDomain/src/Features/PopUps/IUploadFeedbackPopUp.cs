/*
 * Declares an async feedback pop-up for a job that returns nothing.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

public interface IUploadFeedbackPopUp
{
    Task Show(PrintJob job, CancellationToken cToken);
}
