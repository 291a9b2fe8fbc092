/*
 * Declares an async feature run over a list of USB printer data.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.NSL;

public interface IStatusLogFeature
{
    Task ExecuteFeature(List<UsbPrinterData> printers, CancellationToken cToken);
}
