/*
 * On Linux and Mac, USB printer listing only logs that counter and supply collection is
 * unsupported and returns an empty list.
 */
using CalleNix.Domain.Features.UsbMonitor;
using CalleNix.Domain.Models;
using Serilog;
using System.Collections.Generic;

namespace CalleNix.Infra.Usb;

public class CupsUsbPrinterLister : IUsbPrinterLister
{
    public List<ClassDevice> ListUsbPrinters()
    {
        Log.Warning("The collection of Counter and supply information is not supported on Linux/Mac");

        return
        [
        ];
    }
}
