namespace CalleNix.Domain.Features.PrinterMonitoring.WinSpool;

/// <summary>
/// Defines a job monitor.
/// </summary>
public interface IWinJobsMonitor : IDisposable
{
    /// <summary>
    /// Start our event monitors.
    /// </summary>
    void StartMonitor();

    /// <summary>
    /// Stop our monitoring routine.
    /// </summary>
    void StopMonitor();
}
