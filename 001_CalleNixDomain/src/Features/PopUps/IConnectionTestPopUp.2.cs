/*
 * Declares an async pop-up for a job that returns no result.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

public interface IConnectionTestPopUp
{
    Task Show(PrintJob job, CancellationToken cToken);
}
