/*
 * Declares async data collection over device entities that returns a list of entities; a flag
 * forces network printers to load.
 */
using CalleNix.Domain.Models.Entities.LocalSettings;

namespace CalleNix.Domain.Features.PrinterMonitoring;

public interface INetworkPrinterDataCollector
{
    Task<List<PrinterDeviceEntity>> CollectData(List<PrinterDeviceEntity> printers, bool forceLoadNetworkPrinter, CancellationToken cToken);
}
