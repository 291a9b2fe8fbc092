using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PrinterMonitoring.WinSpool;

/// <summary>
/// Manages our jobs monitors for TORRELIO printers.
/// </summary>
public interface IWinJobsMonitorFactory
{
    /// <summary>
    /// Creates a new monitor.
    /// </summary>
    IWinJobsMonitor Create(PrinterInfo printerInfo);
}
