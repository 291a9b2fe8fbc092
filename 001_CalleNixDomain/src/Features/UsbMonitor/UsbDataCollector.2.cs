/*
 * Builds the list of attached USB printers that can be matched to known print queues. The lister
 * supplies the devices, the loader reads each device's data, and only devices whose port or queue
 * name matches an entry in printerInfos are kept, with both names overwritten by that entry's
 * values. A failure on one device is logged and skipped, while a failure of the whole listing is
 * counted in usbErrorMonitor; either way the devices gathered so far are returned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Serilog;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.UsbMonitor
{
    public class UsbDataCollector : IUsbDataCollector
    {
        private readonly IUsbPrinterLister usbPrinterLister;
        private readonly IUsbPrivateInfoLoader usbPrivateInfoLoader;
        private readonly IUsbErrorMonitor usbErrorMonitor;

        public UsbDataCollector(
            IUsbPrinterLister usbPrinterLister,
            IUsbPrivateInfoLoader usbPrivateInfoLoader,
            IUsbErrorMonitor usbErrorMonitor)
        {
            this.usbPrinterLister = usbPrinterLister;
            this.usbPrivateInfoLoader = usbPrivateInfoLoader;
            this.usbErrorMonitor = usbErrorMonitor;
        }

        public List<UsbPrinterData> CollectUsbData(List<PrinterInfo> printerInfos, CancellationToken cToken)
        {
            Log.Debug("USB - Collecting USB data");
            var result = new List<UsbPrinterData>();

            try
            {
                var sourceData = usbPrinterLister.ListUsbPrinters();

                foreach (var printer in sourceData)
                {
                    try
                    {
                        // A device for which LoadPrivateInfo returns false is dropped without any
                        // log entry.
                        if (usbPrivateInfoLoader.LoadPrivateInfo(printer, out var printerData))
                        {
                            // The match ignores case and accepts either the first port or the
                            // printer name; the first matching entry wins. An entry with no ports
                            // throws here, and that exception lands in the per-device catch below.
                            var printerInfo = printerInfos.FirstOrDefault(p => p.Ports[0].Equals(printerData.PortName, System.StringComparison.InvariantCultureIgnoreCase) || p.PrinterName.Equals(printerData.QueueName, System.StringComparison.InvariantCultureIgnoreCase));
                            if (printerInfo != null)
                            {
                                Log.Debug("USB - Found USB printer: {PrinterName} on port {PortName}", printerInfo.PrinterName, printerInfo.Ports[0]);
                                // Copying the names back gives the result the spelling stored in
                                // printerInfos, e.g. a device port read as "usb001" is stored as
                                // "USB001".
                                printerData.PortName = printerInfo.Ports[0];
                                printerData.QueueName = printerInfo.PrinterName;
                                result.Add(printerData);
                            }
                        }
                    }
                    catch (System.Exception printerEx)
                    {
                        // Per-device errors are only logged; they are not counted in
                        // usbErrorMonitor.
                        Log.Error(printerEx, "Failed to communicate with USB printer: {0}", printer.DevicePath);
                    }
                }
            }
            catch (System.Exception ex)
            {
                usbErrorMonitor.RegisterError();
                Log.Error(ex, "USB - Error collecting USB data");
            }

            return result;
        }
    }
}
