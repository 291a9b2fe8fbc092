using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

/// <summary>
/// Informational only: Show returns no user answer, unlike the other pop-ups.
/// </summary>
public interface IConnectionTestPopUp
{
    /// <summary>
    /// Shows a connection test information to the user to inform that
    /// is trying to process the job.
    /// </summary>
    /// <param name="job">Job context.</param>
    /// <param name="cToken">Cancellation token.</param>
    Task Show(PrintJob job, CancellationToken cToken);
}
