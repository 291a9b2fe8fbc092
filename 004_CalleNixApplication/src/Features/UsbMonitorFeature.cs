/*
 * Gates and runs the USB inventory: CanExecute decides from control and agent settings whether a
 * collection is due, and ExecuteFeature, when it is, records the sync time, cleans the error
 * monitor, collects USB data for the given printers and runs the status log. Timing depends on
 * lastSync, guarded by dateMutex, and on the error monitor, which ExecuteFeature updates on
 * failure. A static semaphore allows one ExecuteFeature at a time across instances; overlapping
 * calls return at once.
 */
using Microsoft.Extensions.Options;
using CalleNix.Domain.Features.NSL;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Features.UsbMonitor;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using CalleNix.Domain.Models.Settings.Host;
using Serilog;

namespace CalleNix.Application.Features
{
    public class UsbMonitorFeature : IUsbMonitorFeature
    {
        /// <summary>
        /// Static with a count of one and taken with a zero timeout, so a second concurrent call
        /// gives up instead of waiting.
        /// </summary>
        private static readonly SemaphoreSlim semaphore = new(1, 1);

        private readonly IControlSettingsManager controlSettingsManager;
        private readonly IUsbDataCollector usbDataCollector;
        private readonly IOptionsMonitor<AgentSettings> agentSettings;
        private readonly IStatusLogFeature statusLogFeature;
        private readonly IUsbErrorMonitor usbErrorMonitor;

        private readonly object dateMutex = new();
        /// <summary>
        /// MinValue means no sync yet, so the interval checks in CanExecute pass on the first call.
        /// </summary>
        private DateTime lastSync = DateTime.MinValue;

        public UsbMonitorFeature(IControlSettingsManager controlSettingsManager,
            IUsbDataCollector usbDataCollector,
            IOptionsMonitor<AgentSettings> agentSettings,
            IStatusLogFeature statusLogFeature,
            IUsbErrorMonitor usbErrorMonitor)
        {
            this.usbDataCollector = usbDataCollector;
            this.agentSettings = agentSettings;
            this.statusLogFeature = statusLogFeature;
            this.usbErrorMonitor = usbErrorMonitor;
            this.controlSettingsManager = controlSettingsManager;
        }

        public async Task ExecuteFeature(Dictionary<string, PrinterInfo> printers, CancellationToken cToken)
        {
            if (!await semaphore.WaitAsync(0, cToken)) return;

            try
            {
                if (!await CanExecute(cToken)) return;

                Log.Information("USB - USB Inventory is enabled");

                // lastSync is set before collection starts, so the next interval counts from the
                // start of this run, even if the run fails.
                lock (dateMutex) lastSync = DateTime.Now;

                // Cleanup runs before collection; a failure in this run registers an error in the
                // catch, which CanExecute reads to choose the failure interval.
                usbErrorMonitor.DoCleanup();

                usbDataCollector.CollectUsbData(printers, cToken);

                await statusLogFeature.ExecuteFeature(printers, cToken);
            }
            catch (Exception e)
            {
                usbErrorMonitor.RegisterError();
                Log.Error("USB - Error in the USB Inventory feature: {0}", e);
            }
            finally
            {
                // Runs on every exit once the semaphore is taken, including the early return when
                // CanExecute is false.
                Log.Debug("A total of {0} errors happened during the USB data collection", usbErrorMonitor.TotalErrors());
                semaphore.Release();
            }
        }

        private bool IsLocalInventoryEnabled(LocalInventory localInventory)
            => localInventory.Enable && !agentSettings.CurrentValue.DisableLocalUSBCommunication;

        public async Task<bool> CanExecute(CancellationToken cToken)
        {
            var cSettings = await controlSettingsManager.GetControlSettings(cToken, false);

            // A missing LocalInventory section counts as disabled.
            if (cSettings.LocalInventory is null || !IsLocalInventoryEnabled(cSettings.LocalInventory)) return false;

            lock (dateMutex)
            {
                var scheduledInventory = agentSettings.CurrentValue.ScheduledInventory;
                // A non-negative ScheduledInventory is an hour of day, e.g. 14 allows a run while
                // the hour is 14 and lastSync's day of the month differs from today's.
                if (scheduledInventory >= 0) /* Running on a fixed hour */
                {
                    return lastSync.Day != DateTime.Now.Day && DateTime.Now.Hour == scheduledInventory;
                }
                else
                {
                    // A negative ScheduledInventory selects interval mode: with errors recorded
                    // the wait is InventoryFailTimeUpdate minutes from agent settings, otherwise
                    // InventoryTimeUpdate from control settings; e.g. lastSync 10:00 and 30
                    // minutes allows a run from 10:30.
                    if (usbErrorMonitor.HasErrors())
                    {
                        var TIMEOUT = TimeSpan.FromMinutes(agentSettings.CurrentValue.InventoryFailTimeUpdate); // Timeout to start collecting data
                        return DateTime.Now >= lastSync + TIMEOUT;
                    }
                    else
                    {
                        var TIMEOUT = TimeSpan.FromMinutes(cSettings.LocalInventory.InventoryTimeUpdate); // Timeout to start collecting data
                        return DateTime.Now >= lastSync + TIMEOUT;
                    }
                }
            }
        }
    }
}
