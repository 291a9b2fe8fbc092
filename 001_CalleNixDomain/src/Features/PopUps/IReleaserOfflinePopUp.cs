using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

/// <summary>
/// Determines if user should trigger an offline secure print process.
/// </summary>
public interface IReleaserOfflinePopUp
{
    /// <summary>
    /// Show offline release selection popup.
    /// </summary>
    /// <param name="job">Job context.</param>
    /// <param name="cToken">Cancellation token.</param>
    Task<bool> Show(PrintJob job, CancellationToken cToken);
}
