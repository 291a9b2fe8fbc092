/*
 * Builds the printer database from scratch, but only when it is empty. It lists local printers,
 * turns each into a device entity, and enriches network printers with host data. It then applies
 * the ignore rules, replaces the stored set and rebuilds the caches. It shares
 * PrinterSyncSemaphore with the partial sync so the two never run together, and it returns at once
 * instead of waiting when the semaphore is taken. The repository and the rule feature come from a
 * fresh DI scope on each run.
 */
using Microsoft.Extensions.DependencyInjection;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Entities.LocalSettings;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.PrinterMonitoring.Sync;

public class FullPrintersSync : IFullPrintersSync
{
    private readonly IServiceScopeFactory         scopeFactory;
    private readonly IPrinterLister               printerLister;
    private readonly INetworkPrinterDataCollector networkPrinterDataCollector;
    private readonly IPrintersSyncCacheUtils printersSyncCacheUtils;

    public FullPrintersSync(IServiceScopeFactory         scopeFactory,
                            IPrinterLister               printerLister,
                            INetworkPrinterDataCollector networkPrinterDataCollector,
                            IPrintersSyncCacheUtils      printersSyncCacheUtils)
    {
        this.scopeFactory               = scopeFactory;
        this.printerLister              = printerLister;
        this.networkPrinterDataCollector = networkPrinterDataCollector;
        this.printersSyncCacheUtils = printersSyncCacheUtils;
    }

    public async Task FullSync(CancellationToken cToken)
    {
        // A zero timeout makes this a non-blocking attempt. Returning here happens before the try,
        // so the finally never releases a semaphore this call did not acquire.
        if (!await PrinterSyncSemaphore.Semaphore.WaitAsync(0, cToken))
        {
            return;
        }

        try
        {
            var sw = new Stopwatch();
            sw.Start();

            using var scope = scopeFactory.CreateScope();
            var repo        = scope.ServiceProvider.GetRequiredService<IPrinterDeviceEntityRepository>();
            var ignoredPrinterRulesFeature = scope.ServiceProvider.GetRequiredService<IIgnoredPrinterRulesFeature>();

            // A non-empty database skips the full sync; the finally still releases the semaphore.
            var printersInDatabase = await repo.GetAll(cToken);
            if (printersInDatabase.Count > 0)
            {
                Log.Debug("There is no need to do a full sync");
                return;
            }

            Log.Debug("There are no printers in the database. Starting a full printer sync");

            var updatedPrinters = await CollectPrinterData(ignoredPrinterRulesFeature, cToken);
            await RepopulateDatabase(repo, updatedPrinters, cToken);

            sw.Stop();
            Log.Debug("Full printer sync finished. Duration {0}ms", sw.ElapsedMilliseconds);
        }
        catch (Exception err)
        {
            Log.Error(err, "Full printer sync failed");
        }
        finally
        {
            PrinterSyncSemaphore.Semaphore.Release();
        }
    }

    /// <summary>
    /// forceLoadNetworkPrinter is true, so every network printer with an address is queried
    /// regardless of LastSync. CollectData's return value is ignored because it updates the entity
    /// objects inside updatedPrinters directly. The ignore rules run afterwards and see the
    /// enriched data.
    /// </summary>
    private async Task<List<PrinterDeviceEntity>> CollectPrinterData(IIgnoredPrinterRulesFeature ignoredPrinterRulesFeature
                                                                   , CancellationToken         cToken)
    {
        var updatedPrinters = new List<PrinterDeviceEntity>();
        await printerLister.ListLocalPrinters(printer =>
                                              {
                                                  ProcessFoundPrinter(printer, updatedPrinters);
                                              }, cToken);

        await networkPrinterDataCollector.CollectData(updatedPrinters, true, cToken);
        await ignoredPrinterRulesFeature.ExecuteFeature(updatedPrinters, cToken);

        return updatedPrinters;
    }

    /// <summary>
    /// The caches are rebuilt after the repopulate call so they reflect the newly written set.
    /// </summary>
    private async Task RepopulateDatabase(IPrinterDeviceEntityRepository repo, List<PrinterDeviceEntity> updatedPrinters, CancellationToken cToken)
    {
        await repo.RepopulateDatabase(updatedPrinters, cToken);
        await printersSyncCacheUtils.RecreateCaches(repo, cToken);
    }

    /// <summary>
    /// A null model, manufacturer, serial or address becomes an empty string. The lock keeps the
    /// list consistent if the lister invokes the callback from several threads.
    /// </summary>
    private void ProcessFoundPrinter(EnumeratedPrinter printer, List<PrinterDeviceEntity> updatedPrinters)
    {
        var printerEntity = new PrinterDeviceEntity
                            {
                                Name                   = printer.Name,
                                NetworkAddress         = printer.NetworkAddress ?? string.Empty,
                                Type                   = printer.Type,
                                SystemPrintQueueInfo   = printer,
                                Model                  = printer.Model ?? string.Empty,
                                Manufacturer           = printer.Manufacturer ?? string.Empty,
                                SerialNumber           = printer.SerialNumber ?? string.Empty,
                                CheckSum               = printer.CheckSum
                            };

        lock (updatedPrinters)
        {
            updatedPrinters.Add(printerEntity);
        }
    }
}
