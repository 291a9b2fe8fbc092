/*
 * Pauses every local print queue on a given USB port that is not already paused. It returns a
 * WinPausedUsbQueue that resumes exactly those queues when disposed.
 */
using CalleNix.Domain.Features.UsbMonitor;
using System;
using System.Collections.Generic;
using System.Linq;
using Vanara.PInvoke;

namespace CalleNix.Infra.Usb;

public class WinUsbPrinterPauser : IUsbPrinterPauser
{
    private readonly Commons.IPrinterStatusSetter printerStatusSetter;

    public WinUsbPrinterPauser(Commons.IPrinterStatusSetter printerStatusSetter)
    {
        this.printerStatusSetter = printerStatusSetter;
    }

    public IDisposable PauseUsbPrinter(string usbPort)
    {
        try
        {
            // Port names match ignoring case. Queues that are already paused are left out, so
            // disposal never resumes a queue that was paused before this call.
            var printers = WinSpool.EnumPrinters<WinSpool.PRINTER_INFO_2>(WinSpool.PRINTER_ENUM.PRINTER_ENUM_LOCAL)
                .Where(q => q.pPortName.Equals(usbPort, StringComparison.InvariantCultureIgnoreCase))
                .Where(q => !q.Status.HasFlag(WinSpool.PRINTER_STATUS.PRINTER_STATUS_PAUSED))
                .Select(p => p.pPrinterName)
                .ToList();

            List<string> pausedQueues = new();
            // Only queues whose pause call returns true are recorded for resuming.
            foreach (var printer in printers.Where(q => printerStatusSetter.SetStatus(q,
                         WinSpool.PRINTER_CONTROL.PRINTER_CONTROL_PAUSE)))
            {
                pausedQueues.Add(printer);
            }

            return new WinPausedUsbQueue(pausedQueues, printerStatusSetter);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Error pausing queues that use the usb port {0}", usbPort);
        }

        // On an error the caller still gets a disposable, one that holds no queues, so its using
        // block works unchanged.
        return new WinPausedUsbQueue(new List<string>(), printerStatusSetter);
    }
}
