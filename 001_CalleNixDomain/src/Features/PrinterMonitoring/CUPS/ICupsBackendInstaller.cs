namespace CalleNix.Domain.Features.PrinterMonitoring.CUPS;

/// <summary>
/// Disposable, so the owner disposes it once Install finishes or is cancelled.
/// </summary>
public interface ICupsBackendInstaller : IDisposable
{
    /// <summary>
    /// Install backend funcionality.
    /// </summary>
    Task Install(CancellationToken cToken);
}
