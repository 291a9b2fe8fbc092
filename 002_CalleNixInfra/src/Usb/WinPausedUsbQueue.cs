/*
 * Pauses the local Windows print queues that use a given USB port and returns a disposable token
 * that resumes them. WinUsbPrinterPauser lists the local printers and keeps those on the port that
 * are not already paused. It pauses each one through the shared status setter and records only the
 * queues whose pause call succeeded. WinPausedUsbQueue holds that list and, on its first Dispose,
 * sends a resume for each name; later Dispose calls do nothing. The pause therefore lasts until
 * the token is disposed.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.UsbMonitor;
using CalleNix.Infra.Commons;
using Vanara.PInvoke;

namespace CalleNix.Infra.Usb;

public class WinPausedUsbQueue : IDisposable
{
    /// <summary>
    /// This is a copy of the caller's list, so later changes to that list do not change which
    /// queues get resumed.
    /// </summary>
    private readonly List<string> queues;
    private readonly IPrinterStatusSetter winPrinterStatusSetter;
    private bool disposedValue;

    public WinPausedUsbQueue(List<string> pausedQueues, IPrinterStatusSetter winPrinterStatusSetter)
    {
        queues = new List<string>(pausedQueues);
        this.winPrinterStatusSetter = winPrinterStatusSetter;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                foreach (var queue in queues)
                {
                    winPrinterStatusSetter.SetStatus(queue, WinSpool.PRINTER_CONTROL.PRINTER_CONTROL_RESUME);
                }
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}

public class WinUsbPrinterPauser : IUsbPrinterPauser
{
    private readonly IPrinterStatusSetter printerStatusSetter;

    public WinUsbPrinterPauser(IPrinterStatusSetter printerStatusSetter)
    {
        this.printerStatusSetter = printerStatusSetter;
    }
    public IDisposable PauseUsbPrinter(string usbPort)
    {
        try
        {
            var printersInfo = WinSpool.EnumPrinters<WinSpool.PRINTER_INFO_2>(WinSpool.PRINTER_ENUM.PRINTER_ENUM_LOCAL).
                      Where(q => q.pPortName.Equals(usbPort, StringComparison.InvariantCultureIgnoreCase)).
                      Where(q => !q.Status.HasFlag(WinSpool.PRINTER_STATUS.PRINTER_STATUS_PAUSED)).
                      Select(p => p.pPrinterName).ToList(); // it must be enumerated eagerly

            var pausedPrinters = new List<string>();
            // Because Where filters on the SetStatus result, a queue whose pause call returns
            // false is neither recorded nor resumed later.
            foreach (var printer in printersInfo.Where(q => printerStatusSetter.SetStatus(q, WinSpool.PRINTER_CONTROL.PRINTER_CONTROL_PAUSE)))
            {
                pausedPrinters.Add(printer);
            }

            return new WinPausedUsbQueue(pausedPrinters, printerStatusSetter);
        }
        catch (Exception ex)
        {
            Serilog.Log.Error("Error pausing queues that use the usb port {0}: {1}", usbPort, ex);
        }

        // On any failure an empty token is returned, so disposing it resumes nothing and callers
        // never receive null.
        return new WinPausedUsbQueue([], printerStatusSetter);
    }
}
