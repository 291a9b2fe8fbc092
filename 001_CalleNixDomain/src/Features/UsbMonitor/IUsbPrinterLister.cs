using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.UsbMonitor;

/// <summary>
/// Manages the local usb printer listing based on allowed manufacturer and models.
/// </summary>
public interface IUsbPrinterLister
{
    /// <summary>
    /// List Usb printers.
    /// </summary>
    List<ClassDevice> ListUsbPrinters(List<PrinterInfo> allPrinters);
}
