/*
 * Declares building a StatusLogRoot from a list of USB printer data.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.NSL;

public interface IStatusLogFactory
{
    StatusLogRoot Create(List<UsbPrinterData> printers);
}
