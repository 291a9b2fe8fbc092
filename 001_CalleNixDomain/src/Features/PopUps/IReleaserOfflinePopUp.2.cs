/*
 * Declares an async pop-up for a job that returns a boolean.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

public interface IReleaserOfflinePopUp
{
    Task<bool> Show(PrintJob job, CancellationToken cToken);
}
