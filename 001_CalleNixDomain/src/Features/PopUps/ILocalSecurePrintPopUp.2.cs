/*
 * Declares an async pop-up for a job that returns a UserAction.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

public interface ILocalSecurePrintPopUp
{
    Task<UserAction> Show(PrintJob job, CancellationToken cToken);
}
