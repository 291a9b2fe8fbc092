/*
 * Declares a synchronous listing of USB printers as ClassDevice entries.
 */
using CalleNix.Domain.Models;
using System.Collections.Generic;

namespace CalleNix.Domain.Features.UsbMonitor;

public interface IUsbPrinterLister
{
    List<ClassDevice> ListUsbPrinters();
}
