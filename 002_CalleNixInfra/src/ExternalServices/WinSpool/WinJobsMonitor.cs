/*
 * Watches one printer for job changes on a dedicated thread and hands each non-empty notification
 * to the notification processor. The thread waits on two handles: the printer's change handle and
 * a manual-reset event that the cancellation token sets, so StopMonitor wakes the wait without
 * closing a handle. The loop ends on cancellation, on a failed FindNextPrinterChangeNotification,
 * or on an exception, which is logged and disposes the monitor.
 */
using CalleNix.Domain.Features.PrinterMonitoring.WinSpool;
using CalleNix.Domain.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool
{
    /// <summary>
    /// Represents a monitor for Windows spool jobs.
    /// </summary>
    public sealed class WinJobsMonitor : IWinJobsMonitor, IDisposable
    {
        private bool disposedValue;

        private readonly UnmanagedNotificationInfo notificationInfo;
        private readonly PrinterInfo printerInfo;
        private readonly IWinJobNotificationProcessor notificationProcessor;
        /// <summary>
        /// This one source both stops the loop and is passed to Process, so stopping the monitor
        /// also cancels the token given to per-job processing.
        /// </summary>
        private readonly CancellationTokenSource cToken = new CancellationTokenSource();

        /// <summary>
        /// Represents a monitor for Windows spool jobs.
        /// </summary>
        public WinJobsMonitor(UnmanagedNotificationInfo notificationInfo, PrinterInfo printerInfo, IWinJobNotificationProcessor notificationProcessor)
        {
            this.notificationInfo = notificationInfo;
            this.printerInfo = printerInfo;
            this.notificationProcessor = notificationProcessor;
        }

        /// <summary>
        /// Starts the Windows spool jobs monitor.
        /// </summary>
        public void StartMonitor()
        {
            Log.Debug("Starting jobs monitor for printer: {0}", printerInfo.PrinterName);
            Thread t = new Thread(() => DoMonitor());
            t.Start();
        }

        /// <summary>
        /// Stops the Windows spool jobs monitor.
        /// </summary>
        public void StopMonitor()
        {
            Log.Debug("Stopping jobs monitor for printer: {0}", printerInfo.PrinterName);
            cToken.Cancel();
        }

        /// <summary>
        /// Monitors Windows spool for new and removed jobs.
        /// </summary>

        private void DoMonitor()
        {
            try
            {
                // The event is manual-reset and starts unset; once set it stays set, so each later
                // wait also sees the cancellation.
                Kernel32.SafeEventHandle cancelEvent = Kernel32.CreateEvent(null, true, false, null);
                // Order matters: the change handle is index 0 and the cancel event index 1, which
                // MonitorLoop tests as WAIT_OBJECT_0 + 1.
                var syncHandles = new List<ISyncHandle>(2)
                {
                    notificationInfo.HChanges,
                    cancelEvent
                };
                // If the token is already cancelled, Register runs the callback at once, so the
                // event is still set.
                cToken.Token.Register(() =>
                {
                    Kernel32.SetEvent(cancelEvent);
                });

                //Start monitoring the printer
                MonitorLoop(syncHandles);

            }
            catch (Exception e)
            {
                Log.Error("Error monitoring jobs for {0}. {1}", printerInfo.PrinterName, e);
                Dispose();
            }
        }

        private void MonitorLoop(List<ISyncHandle> syncHandles)
        {
            PRINTER_CHANGE f = default;
            SafePRINTER_NOTIFY_INFO pn = default;

            while (true)
            {
                // uint.MaxValue waits with no timeout. With bWaitAll false the lowest signalled
                // index is reported, so a pending change is handled before a cancellation that
                // arrives at the same time.
                if (Kernel32.WaitForMultipleObjects(syncHandles, false, uint.MaxValue) == Kernel32.WAIT_STATUS.WAIT_OBJECT_0 + 1)
                {
                    Log.Debug("Cancellation requested for " + printerInfo.PrinterName + "'s jobs monitor");
                    return;
                }
                // Reads the change flags into f and the notification data into pn; a false return
                // leaves the loop and ends the thread.
                if (!FindNextPrinterChangeNotification(notificationInfo.HChanges, ref f, notificationInfo.PNotifyOptions, ref pn)) break;
                // Rounds with no change flags, no data or a zero entry count are skipped.
                if (f != default && !pn.IsNull && ((PRINTER_NOTIFY_INFO)pn).Count > 0u)
                    notificationProcessor.Process(printerInfo.PrinterName, f, pn, notificationInfo.HPrinter, cToken.Token);
                // The notification buffer is closed after Process returns, once per round.
                pn?.Close();
            }
        }


        #region IDisposable
        /// <summary>
        /// Releases the notification info only when disposing is true, and only on the first call;
        /// later calls do nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                    notificationInfo?.Dispose();
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
