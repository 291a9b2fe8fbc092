/*
 * Every call to load private USB printer data throws NotSupportedException, so the out value is
 * never assigned.
 */
using CalleNix.Domain.Features.UsbMonitor;
using CalleNix.Domain.Models;

namespace CalleNix.Infra.Usb;
public class CupsUsbPrivateInfoLoader : IUsbPrivateInfoLoader
{
    public bool LoadPrivateInfo(ClassDevice usbDevice, out UsbPrinterData usbPrinterData)
    {
        throw new NotSupportedException("Loading USB private information is not supported on Linux/Mac");
    }
}
