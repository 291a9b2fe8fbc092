/*
 * Refreshes USB printer data inside the given printer dictionary. Printers are listed over USB,
 * the counters and supplies of every USB printer are cleared, and then data is loaded for each
 * device whose queue name matches a printer. Any exception stops the pass, is logged, and is
 * counted in the error monitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Domain.Features.UsbMonitor;

public class UsbDataCollector(
    IUsbPrinterLister usbPrinterLister,
    IUsbPrivateInfoLoader usbPrivateInfoLoader,
    IUsbErrorMonitor usbErrorMonitor) : IUsbDataCollector {
    public void CollectUsbData(Dictionary<string,PrinterInfo> printers, CancellationToken cToken) {
        Log.Debug("USB - Collecting USB data");

        try {
            // ListUSBPrinters needs this type of list...
            var l = printers.Values.ToList();

            var usbPrinters = usbPrinterLister.ListUsbPrinters(l);
            // Clearing happens after listing, so if listing throws, old data stays. A USB printer
            // with no loadable device data ends up with empty counters and supplies.
            ClearOldData(printers);

            // Go through the printer list
            foreach (var device in usbPrinters) {
                // Devices whose private information cannot be loaded are skipped without logging.
                if (!usbPrivateInfoLoader.LoadPrivateInfo(device, out var data)) {
                    continue;
                }

                // Find print queue with this port
                var printer = printers
                    .Where(p => p.Value.PrinterName == device.QueueName)
                    .ToList();

                if (!printer.Any()) {
                    Log.Debug("USB - There is no print queue using the port {0}", device.UsbPort);
                    continue;
                }

                // Collect and save data into the printer info
                var p = printer.First().Value;
                Log.Debug("USB - Print queue {0} is using the USB port {1}", p.PrinterName, device.UsbPort);
                p.LoadUsbPrinterData(data);
            }
        } catch (Exception e) {
            usbErrorMonitor.RegisterError();
            Log.Error("USB - Error collecting USB data: {0}", e);
        }
    }

    private static void ClearOldData(Dictionary<string,PrinterInfo> printers) {
        foreach (var printer in printers.Values.Where(p => p.IsUsb)) {
            printer.Counters.Clear();
            printer.Supplies.Clear();
        }
    }
}
