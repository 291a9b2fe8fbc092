using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.NSL;

/// <summary>
/// Builds one StatusLogSupplyReading for a printer from its counter list.
/// </summary>
public interface ISupplyReadingFactory
{
    /// <summary>
    /// Produce a single supply reading given the printer info and associated counters.
    /// </summary>
    StatusLogSupplyReading Create(PrinterInfo printerInfo, List<StatusLogCounter> counters);
}
