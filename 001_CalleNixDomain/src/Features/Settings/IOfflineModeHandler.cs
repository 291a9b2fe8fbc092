using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings;

/// <summary>
/// Manages our offline mode of operation.
///
/// The flag is not meant to persist to disk while active.
/// Soulution is still not broadly developed. Please consider this as experimental.
/// </summary>
public interface IOfflineModeHandler
{
    /// <summary>
    /// Handles the Host exception to handle offline operation.
    /// </summary>
    /// <param name="job">The job being processed.</param>
    /// <param name="interactiveAuth">Set true when job uses na interactive auth.</param>
    /// <param name="localSecurePrint">Set true when job uses a local secure print.</param>
    /// <param name="cToken">Cancellation token.</param>
    Task Handle(PrintJob job, Exception ex, bool interactiveAuth, bool localSecurePrint, CancellationToken cToken);
}
