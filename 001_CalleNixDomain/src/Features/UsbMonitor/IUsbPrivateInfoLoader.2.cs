/*
 * Declares a try-style load that maps a ClassDevice to UsbPrinterData and reports success as a
 * bool.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.UsbMonitor;

public interface IUsbPrivateInfoLoader
{
    bool LoadPrivateInfo(ClassDevice usbDevice, out UsbPrinterData usbPrinterData);
}
