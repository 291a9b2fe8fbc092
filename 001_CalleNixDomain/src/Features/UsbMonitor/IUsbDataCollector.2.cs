/*
 * Declares a synchronous collection of USB printer data from a list of PrinterInfo that also takes
 * a cancellation token.
 */
using CalleNix.Domain.Models;
using System.Collections.Generic;
using System.Threading;

namespace CalleNix.Domain.Features.UsbMonitor;

public interface IUsbDataCollector
{
    List<UsbPrinterData> CollectUsbData(List<PrinterInfo> printerInfos, CancellationToken cToken);
}
