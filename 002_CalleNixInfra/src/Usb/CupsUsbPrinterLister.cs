using CalleNix.Domain.Features.UsbMonitor;
using CalleNix.Domain.Models;

namespace CalleNix.Infra.Usb;

public class CupsUsbPrinterLister : IUsbPrinterLister
{
    /// <summary>
    /// USB port listing only works on windows. On Linux/Mac, we return an empty list.
    /// Counter and WMI for supply information is not supported on Linux/Mac.
    /// </summary>
    public List<ClassDevice> ListUsbPrinters(List<PrinterInfo> allPrinters)
    {
        // The result is always empty, so callers find no USB devices on this platform. The warning
        // is logged on every call.
        Serilog.Log.Warning("The collection of Counter and supply information is not supported on Linux/Mac");
        // cups doesn't support USB listing
        return [];
    }
}
