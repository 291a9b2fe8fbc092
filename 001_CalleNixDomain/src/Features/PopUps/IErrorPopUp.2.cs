/*
 * Declares an async pop-up that shows a job's exception and returns nothing.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

public interface IErrorPopUp
{
    Task Show(PrintJob job, Exception ex, CancellationToken cToken);
}
