using CalleNix.Domain.Models;
using Vanara.PInvoke;

namespace CalleNix.Domain.Features.PrinterMonitoring.WinSpool;

/// <summary>
/// Defines a windows notifified jobs processor.
/// </summary>
public interface IWinJobNotificationProcessor
{
    /// <summary>
    /// Processes a single notification from spool.
    /// </summary>
    void Process(string printerName, WinSpool.PRINTER_CHANGE change, WinSpool.PRINTER_NOTIFY_INFO notifyInfo,
        WinSpool.SafeHPRINTER hPrinter, CancellationToken cToken);

    /// <summary>
    /// Process a new job - convert the hotfolder file (newer method).
    /// </summary>
    Task ProcessNewJob(PrintJob printJob, CancellationToken cToken);

    /// <summary>
    /// Process the job file by id.
    /// </summary>
    Task ProcessNewJob(uint jobId, CancellationToken cToken);
}
