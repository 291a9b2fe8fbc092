using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PrinterMonitoring;

/// <summary>
/// Holds data collected from network printer agents.
/// </summary>
public interface INetworkPrinterDataCollector
{
    /// <summary>
    /// Read data collected by network printer agents.
    /// </summary>
    Task CollectData(Dictionary<string, PrinterInfo> printers, bool forceLoadNetworkPrinter, CancellationToken cToken);
}
