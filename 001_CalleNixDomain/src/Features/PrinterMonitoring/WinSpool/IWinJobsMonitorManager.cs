namespace CalleNix.Domain.Features.PrinterMonitoring.WinSpool;

/// <summary>
/// Manages our jobs monitors for TORRELIO printers.
/// </summary>
public interface IWinJobsMonitorManager
{
    /// <summary>
    /// Activates print job monitoring.
    /// </summary>
    void MonitorPrintJobs();

    /// <summary>
    /// Deactivates print job monitoring.
    /// </summary>
    void StopMonitoringJobs();
}
