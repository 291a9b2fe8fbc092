namespace CalleNix.Domain.Features.PrinterMonitoring;

/// <summary>
/// Monitors printer changes (prints, added, updated, etc).
/// </summary>
public interface IPrinterChangesMonitor
{
    /// <summary>
    /// Start monitoring print server for updates.
    /// </summary>
    Task StartMonitoring(CancellationToken cToken);
}
