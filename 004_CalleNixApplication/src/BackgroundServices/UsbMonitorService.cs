/*
 * Runs a USB inventory of cached printers when allowed, stores the results in the printer cache
 * and device repository, and hands them to the status log feature. ExecuteFeature holds a
 * semaphore across each run and asks CanExecute, which chooses between newly seen printers, an
 * interval and a daily hour. Both methods share lastSync and syncedPrinters under dateMutex.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Domain.Features.NSL;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Features.UsbMonitor;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using CalleNix.Domain.Models.Settings.Host;
using Serilog;

namespace CalleNix.Application.BackgroundServices;

public class UsbMonitorService(IControlSettingsManager controlSettingsManager,
                               IUsbDataCollector usbDataCollector,
                               IOptionsMonitor<AgentSettings> agentSettings,
                               IStatusLogFeature statusLogFeature,
                               IUsbErrorMonitor usbErrorMonitor,
                               IServiceScopeFactory serviceScopeFactory,
                               IPrintersCache cache) : IUsbMonitorFeature
{
    /// <summary>
    /// Static, so the single slot is shared by every instance; a zero timeout makes an overlapping
    /// call return at once instead of queueing.
    /// </summary>
    private static readonly SemaphoreSlim semaphore = new(1, 1);
    private readonly object dateMutex = new();
    private DateTime lastSync = DateTime.MinValue;
    private List<string> syncedPrinters = [];

    public async Task ExecuteFeature(CancellationToken cToken)
    {
        if (!await semaphore.WaitAsync(0, cToken))
        {
            return;
        }
        try
        {
            if (!await CanExecute(cToken))
            {
                return;
            }

            Log.Information("USB - USB Inventory is enabled");
            var printers = cache.GetAllCacheByIdCopy().Values.ToList();

            if (printers.Count == 0)
            {
                return;
            }

            // The timestamp is taken before collecting, so a run that throws still pushes back the
            // next interval run.
            lock(dateMutex)
            {
                lastSync = DateTime.Now;
            }

            usbErrorMonitor.DoCleanup();
            var collectedPrinters = usbDataCollector.CollectUsbData(printers, cToken);
            await PersisistCollectedData(collectedPrinters, cToken);
            await statusLogFeature.ExecuteFeature(collectedPrinters, cToken);
        }
        catch(Exception e)
        {
            usbErrorMonitor.RegisterError();
            Log.Error(e, "USB - Error in the USB Inventory feature");
        }
        finally
        {
            Log.Debug("A total of {0} errors happened during the USB data collection", usbErrorMonitor.TotalErrors());
            // Release is reached only through the try, which is entered after the wait succeeded,
            // so the early return above never releases a slot it does not hold.
            semaphore.Release();
        }
    }

    private bool IsLocalInventoryEnabled(LocalInventory localInventory)
    {
        return localInventory.Enable && !agentSettings.CurrentValue.DisableLocalUSBCommunication;
    }

    public async Task<bool> CanExecute(CancellationToken cToken)
    {
        var controlSettings = await controlSettingsManager.GetControlSettings(cToken, false);

        if (controlSettings.LocalInventory == null || !IsLocalInventoryEnabled(controlSettings.LocalInventory))
        {
            return false;
        }

        var printersCache = cache.GetAllCacheByName().Keys.ToList();

        lock (dateMutex)
        {
            // Any cache name not yet seen triggers a run at once and is recorded; only one new
            // name is added per call.
            foreach (var printerId in printersCache)
            {
                if (!syncedPrinters.Contains(printerId))
                {
                    syncedPrinters.Add(printerId);

                    return true;
                }
            }

            var scheduledInventory = agentSettings.CurrentValue.ScheduledInventory;

            // A negative ScheduledInventory means interval mode: with lastSync at 10:00 and
            // InventoryTimeUpdate 60, 10:59 returns false and 11:00 true; while the error monitor
            // has errors, InventoryFailTimeUpdate minutes is used instead.
            if (scheduledInventory < 0)
            {
                if (usbErrorMonitor.HasErrors())
                {
                    var errorThreshold = TimeSpan.FromMinutes(agentSettings.CurrentValue.InventoryFailTimeUpdate);

                    return DateTime.Now >= lastSync + errorThreshold;
                }
                var threshold = TimeSpan.FromMinutes(controlSettings.LocalInventory.InventoryTimeUpdate);

                return DateTime.Now >= lastSync + threshold;
            }

            // Otherwise the value is an hour of day: with 3, a run fires during the 3 o'clock hour
            // of a day whose day-of-month differs from that of lastSync.
            return lastSync.Day != DateTime.Now.Day && DateTime.Now.Hour == scheduledInventory;
        }
    }

    /// <summary>
    /// Opens a fresh scope per call for the repository; entries without a cached printer or without
    /// a stored entity are skipped, and the cache is updated before the stored entity.
    /// </summary>
    public async Task PersisistCollectedData(List<UsbPrinterData> collectedPrinters, CancellationToken cToken)
    {
        using var scope = serviceScopeFactory.CreateScope();

        var repository = scope.ServiceProvider.GetRequiredService<IPrinterDeviceEntityRepository>();

        foreach (var collected in collectedPrinters)
        {
            if (!cache.GetCacheByName(collected.QueueName, out var printer))
            {
                continue;
            }
            printer!.LoadUsbPrinterData(collected);

            cache.AddOrUpdate(printer);

            var registered = await repository.GetByName(collected.QueueName, cToken);

            if (registered is null)
            {
                continue;
            }
            registered.LoadUsbPrinterData(collected);

            await repository.Update(registered, cToken);
        }
    }
}
