using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.UsbMonitor;

/// <summary>
/// Loads the private info of a given usb printer.
/// </summary>
public interface IUsbPrivateInfoLoader
{
    /// <summary>
    /// Retrieves Private info data from USB printer by device instance.
    /// </summary>
    bool LoadPrivateInfo(ClassDevice usbDevice, out UsbPrinterData usbPrinterData);
}
