/*
 * On Linux and Mac, loading private USB printer data always throws NotSupportedException, so
 * callers get neither data nor a return value.
 */
using CalleNix.Domain.Features.UsbMonitor;
using CalleNix.Domain.Models;
using System;

namespace CalleNix.Infra.Usb;

public class CupsUsbPrivateInfoLoader : IUsbPrivateInfoLoader
{
    public bool LoadPrivateInfo(ClassDevice usbDevice, out UsbPrinterData usbPrinterData)
    {
        throw new NotSupportedException("The collection of private USB information is not supported on Linux/Mac");
    }
}
