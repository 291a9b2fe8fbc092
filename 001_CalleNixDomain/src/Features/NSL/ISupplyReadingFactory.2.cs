/*
 * Declares building one supply reading from a printer's data and its counters.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.NSL;

public interface ISupplyReadingFactory
{
    StatusLogSupplyReading Create(UsbPrinterData printerInfo, List<StatusLogCounter> counters);
}
