/*
 * Applies a given set of enumerated printers to the database. Each printer updates the stored
 * entity with the same name or creates a new one. The network printers among them are then
 * enriched with host data, the ignore rules run, the entities are saved again and the caches
 * rebuilt. It takes the same PrinterSyncSemaphore as the full sync but waits for it rather than
 * giving up, so a partial sync that arrives during a full sync runs afterwards.
 */
using Microsoft.Extensions.DependencyInjection;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Entities.LocalSettings;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.PrinterMonitoring.Sync;

public class PartialPrinterSync : IPartialPrinterSync
{
    private readonly IServiceScopeFactory                       scopeFactory;
    private readonly INetworkPrinterDataCollector               networkPrinterDataCollector;
    private readonly IPrintersSyncCacheUtils printersSyncCacheUtils;

    public async Task PartialSync(List<EnumeratedPrinter> printers, CancellationToken cToken)
    {
        // The wait sits outside the try. If cancellation ends it, the exception goes to the
        // caller, and the finally never releases a semaphore that was not acquired.
        await PrinterSyncSemaphore.Semaphore.WaitAsync(cToken);

        try
        {
            Log.Debug("Starting a partial printer sync");
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            using var scope = scopeFactory.CreateScope();
            var repo        = scope.ServiceProvider.GetRequiredService<IPrinterDeviceEntityRepository>();
            var ignoredPrinterRulesFeature = scope.ServiceProvider.GetRequiredService<IIgnoredPrinterRulesFeature>();

            var updatedPrinters = new List<PrinterDeviceEntity>();

            // Printers are synced one after another on the single scoped repository. A failure on
            // one is logged inside SyncPrinter and the rest continue, so updatedPrinters holds
            // only the ones that succeeded.
            foreach (var printer in printers)
            {
                await SyncPrinter(repo, printer, updatedPrinters, cToken);
            }

            await CollectNetworkData(repo, ignoredPrinterRulesFeature, updatedPrinters, cToken);
            Log.Debug("A total of {0} printers have been synchronized", updatedPrinters.Count);

            // Runs after CollectNetworkData has saved, so the caches are built from the stored
            // state.
            await printersSyncCacheUtils.RecreateCaches(repo, cToken); 

            sw.Stop();

            Log.Debug("Partial printer sync finished. Duration {0}ms", sw.ElapsedMilliseconds);
        }
        catch (Exception err)
        {
            Log.Error(err, "Partial printer sync failed");
        }
        finally
        {
            PrinterSyncSemaphore.Semaphore.Release();
        }
    }

    public PartialPrinterSync(IServiceScopeFactory               scopeFactory
                            , INetworkPrinterDataCollector       networkPrinterDataCollector
                            , IPrintersSyncCacheUtils printersSyncCacheUtils)
    {
        this.scopeFactory               = scopeFactory;
        this.networkPrinterDataCollector = networkPrinterDataCollector;
        this.printersSyncCacheUtils =printersSyncCacheUtils;
    }

    /// <summary>
    /// An existing entity is matched by name. Its address is always overwritten and becomes empty
    /// when the enumerated one is null. A null model, manufacturer or serial, however, keeps the
    /// stored value, so details filled in earlier from the host survive a resync. New printers get
    /// empty strings for missing values.
    /// </summary>
    private async Task SyncPrinter(IPrinterDeviceEntityRepository     repo
                                 , EnumeratedPrinter printer
                                 , List<PrinterDeviceEntity>         updatedPrinters
                                 , CancellationToken cToken)
    {
        Log.Debug("Syncing printer: {0}", printer.Name);

        try
        {
            var dbPrinter = await repo.GetByName(printer.Name, cToken);

            if (dbPrinter != null)
            {
                dbPrinter.NetworkAddress       = printer.NetworkAddress ?? string.Empty;
                dbPrinter.Type                 = printer.Type;
                dbPrinter.Model                = printer.Model           ?? dbPrinter.Model;
                dbPrinter.Manufacturer         = printer.Manufacturer    ?? dbPrinter.Manufacturer;
                dbPrinter.SerialNumber         = printer.SerialNumber    ?? dbPrinter.SerialNumber;
                dbPrinter.SystemPrintQueueInfo = printer;
                dbPrinter.CheckSum             = printer.CheckSum;

                await repo.Update(dbPrinter, cToken);

                updatedPrinters.Add(dbPrinter);
            }
            else
            {
                Log.Debug("Printer {0} is new. Sync is needed", printer.Name);
                var newEntity = new PrinterDeviceEntity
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

                await repo.Add(newEntity, cToken);

                updatedPrinters.Add(newEntity);
            }
        }
        catch (Exception err)
        {
            Log.Error(err, "Failed to sync printer: {0}", printer.Name);
        }
    }

    /// <summary>
    /// The first SaveChanges stores the new and changed rows before the host is queried. Collection
    /// is forced, so every network printer here is queried regardless of LastSync, and the entities
    /// are modified in place. UpdateRange and the second SaveChanges then store the host data, the
    /// new LastSync and any changes the ignore rules made.
    /// </summary>
    private async Task CollectNetworkData(IPrinterDeviceEntityRepository repo, IIgnoredPrinterRulesFeature ignoredPrinterRulesFeature, List<PrinterDeviceEntity> updatedPrinters, CancellationToken cToken)
    {
        await repo.SaveChanges(cToken);

        await networkPrinterDataCollector.CollectData(updatedPrinters, true, cToken);
        
        // Execute ignored printers rule
        await ignoredPrinterRulesFeature.ExecuteFeature(updatedPrinters, cToken); 
        
        await repo.UpdateRange(updatedPrinters, cToken);
        await repo.SaveChanges(cToken);
    }
}
