/*
 * Holds the names of paused print queues and resumes each one through the status setter when
 * disposed, so a using block around the work restores them.
 */
using Vanara.PInvoke;
using System.Collections.Generic;
using System;

namespace CalleNix.Infra.Usb;

public class WinPausedUsbQueue : IDisposable
{
    private readonly List<string> queues;
    private readonly Commons.IPrinterStatusSetter winPrinterStatusSetter;
    private bool disposedValue;

    public WinPausedUsbQueue(List<string> pausedQueues, Commons.IPrinterStatusSetter winPrinterStatusSetter)
    {
        // Copies the list so that later changes to the caller's list do not alter which queues get
        // resumed.
        queues = new List<string>(pausedQueues);
        this.winPrinterStatusSetter = winPrinterStatusSetter;
    }

    protected virtual void Dispose(bool disposing)
    {
        // The disposedValue flag turns a second Dispose call into a no-op, so each queue is
        // resumed at most once.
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
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
