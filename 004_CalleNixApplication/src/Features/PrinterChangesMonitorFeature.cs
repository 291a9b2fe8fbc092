/*
 * Starts the printer changes monitor and watches the settings folder, reloading the printers cache
 * on a background thread when a change event's path contains the print queues file name.
 * ExecuteInternalAsync sets both up and returns at once, so the work goes on through the monitor
 * and the watcher's event handler.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Infra.Commons;
using Serilog;
using System.IO;
using static CalleNix.Domain.Defaults.ServiceDefaults;

namespace CalleNix.Application.Features
{
    public class PrinterChangesMonitorFeature : TorrelioBackgroundService
    {
        private readonly IPrinterChangesMonitor printerChangesMonitor;
        private readonly IPrintersCache printersCache;
        private readonly IFileSystemWatcherFactory fileSystemWatcherFactory;

        public PrinterChangesMonitorFeature(IPrinterChangesMonitor printerChangesMonitor,
            IPrintersCache printersCache,
            IFileSystemWatcherFactory fileSystemWatcherFactory)
        {
            this.printerChangesMonitor = printerChangesMonitor;
            this.printersCache = printersCache;
            this.fileSystemWatcherFactory = fileSystemWatcherFactory;
        }

        protected override Task ExecuteInternalAsync(CancellationToken cToken)
        {
            printerChangesMonitor.StartMonitoring(cToken);

            MonitorPrintQueuesJson();

            return Task.CompletedTask;
        }

        private void MonitorPrintQueuesJson()
        {
            // The watcher takes every file in the folder via the *.* filter; narrowing to the one
            // file happens in OnChanged.
            var watcher = fileSystemWatcherFactory.Create(SettingsFolder);

            // Only name and last-write changes are notified, and only the Changed event is
            // handled, so creations, deletions and renames get no handler.
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
            watcher.Filter = "*.*";

            watcher.Changed += OnChanged;
            watcher.EnableRaisingEvents = true;
        }

        private void OnChanged(object source, FileSystemEventArgs e)
        {
            // The match is a substring test of the full path against PrintQueuesPath's file name,
            // so any path containing that name passes.
            if (!e.FullPath.Contains(Path.GetFileName(PrintQueuesPath))) return;

            Log.Debug("Print-queues.json has been changed. Reloading the printers cache");
            // The reload runs on a new thread, so the watcher callback returns without waiting for
            // it.
            new Thread(() =>
            {
                printersCache.ReloadCache();
            }).Start();
        }
    }
}
