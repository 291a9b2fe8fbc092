using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.UsbMonitor;

/// <summary>
/// Works on the passed printers dictionary; the method itself returns nothing.
/// </summary>
public interface IUsbDataCollector
{
    /// <summary>
    /// Collect data from usb printers that were registered by Win PrintUI.exe
    /// </summary>
    void CollectUsbData(Dictionary<string, PrinterInfo> printers, CancellationToken cToken);
}
