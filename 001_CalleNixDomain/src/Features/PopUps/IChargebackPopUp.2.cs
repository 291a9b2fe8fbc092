/*
 * Declares an async pop-up for a job that returns a PopUpResult that is not nullable.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

public interface IChargebackPopUp
{
    Task<PopUpResult> Show(PrintJob job, CancellationToken cToken);
}
