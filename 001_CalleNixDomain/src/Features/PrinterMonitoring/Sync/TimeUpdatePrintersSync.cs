/*
 * Reconciles the printers the OS lister reports with the stored printer entities and the memory
 * cache, while holding the shared PrinterSyncSemaphore. Sync loads both sides keyed by name and
 * deletes stored printers and cache entries the OS no longer reports. It then sorts each reported
 * printer as new, changed (checksum differs) or unchanged. PersistData collects data for these
 * sets, applies the ignored-printer rules, writes adds and updates, and calls RecreateCaches.
 * Exceptions are caught and logged at debug level.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Entities.LocalSettings;
using Serilog;

namespace CalleNix.Domain.Features.PrinterMonitoring.Sync;

public class TimeUpdatePrintersSync : ITimeUpdatePrintersSync
{
    private readonly IServiceScopeFactory scopeFactory;

    private readonly IPrinterLister printerLister;

    private readonly IPrintersCache printersCache;

    private readonly INetworkPrinterDataCollector networkPrinterDataCollector;


    private readonly IPrintersSyncCacheUtils printersSyncCacheUtils;

    public TimeUpdatePrintersSync(IServiceScopeFactory scopeFactory, IPrinterLister printerLister,
        IPrintersCache printersCache, INetworkPrinterDataCollector networkPrinterDataCollector,
        IPrintersSyncCacheUtils printersSyncCacheUtils)
    {
        this.scopeFactory = scopeFactory;
        this.printerLister = printerLister;
        this.printersCache = printersCache;
        this.networkPrinterDataCollector = networkPrinterDataCollector;
        this.printersSyncCacheUtils = printersSyncCacheUtils;
    }


    public async Task Sync(CancellationToken cToken)
    {
        await PrinterSyncSemaphore.Semaphore.WaitAsync(cToken);
        try
        {
            Log.Debug("Starting a partial printer sync");
            var sw = new Stopwatch();
            sw.Start();
            //Lists of printers to use
            using var scope = scopeFactory.CreateScope();
            var repo = scope.ServiceProvider
                .GetRequiredService<IPrinterDeviceEntityRepository>();
            var ignoredPrinterRulesFeature = scope.ServiceProvider
                .GetRequiredService<IIgnoredPrinterRulesFeature>();

            //Load data to reference the printers, system printers, database printers and memory printers
            var currentPrinters = new Dictionary<string, EnumeratedPrinter>();
            var dbPrinters = new Dictionary<string, PrinterDeviceEntity>();
            // Fills both dictionaries in place, with the OS enumeration and the database read
            // running at the same time.
            await LoadSystemPrinters(repo, currentPrinters, dbPrinters, cToken);

            // The same dictionary serves both to find cache entries for vanished printers and to
            // spot unchanged printers that are missing from the cache.
            var cache = printersCache.GetAllCacheByName();

            //Delete from database the printers that are not in the system
            await SyncRemovedPrinters(dbPrinters, currentPrinters, cache, repo, cToken);

            //Printers from the operative system
            List<PrinterDeviceEntity> toUpdate = [];
            List<PrinterDeviceEntity> toAdd = [];
            // This runs after SyncRemovedPrinters has pruned dbPrinters to names the OS still
            // reports, so every printer here is either matched or new.
            foreach (var printer in currentPrinters.Values)
            {
                LoadPrinter(dbPrinters, printer, toUpdate, toAdd, cache);
            }

            //Update memory printer cache
            await PersistData(dbPrinters, toUpdate, toAdd, repo, ignoredPrinterRulesFeature, cToken);
            sw.Stop();
            Log.Debug("Partial printer sync finished. Duration {0}ms", sw.ElapsedMilliseconds);
        }
        catch (Exception e)
        {
            // Logged at Debug level only. Deletions already saved by SyncRemovedPrinters stay
            // committed when a later step fails.
            Log.Debug(e, "Partial printer sync failed");
        }
        finally
        {
            PrinterSyncSemaphore.Semaphore.Release();
        }
    }


    /// <summary>
    /// Sorts one enumerated printer. A stored match with a different checksum is updated in place
    /// and queued in toUpdate. A match with the same checksum is only re-cached when absent from
    /// the cache. No match becomes a new entity in toAdd.
    /// </summary>
    private void LoadPrinter(Dictionary<string, PrinterDeviceEntity> dbPrinters, EnumeratedPrinter printer,
        List<PrinterDeviceEntity> toUpdate,
        List<PrinterDeviceEntity> toAdd, Dictionary<string, PrinterInfo> cache)
    {
        //Check if the printer already exists
        if (dbPrinters.TryGetValue(printer.Name, out var savedPrinter) && savedPrinter != null)
        {
            // Set on every match, including unchanged ones, so the entity carries the latest OS
            // queue info.
            savedPrinter.SystemPrintQueueInfo = printer;
            if (savedPrinter.CheckSum != printer.CheckSum)
            {
                Log.Debug("Printer {0} has a pending sync", savedPrinter.Name);
                // Update printer information
                savedPrinter.NetworkAddress = printer.NetworkAddress ?? savedPrinter.NetworkAddress;
                // Type is copied unconditionally, while the neighbouring fields use ?? so a null
                // from the OS keeps the stored value; for example, a null Model leaves the saved
                // Model intact.
                savedPrinter.Type = printer.Type;
                savedPrinter.Model = printer.Model ?? savedPrinter.Model;
                savedPrinter.Manufacturer = printer.Manufacturer ?? savedPrinter.Manufacturer;
                savedPrinter.SerialNumber = printer.SerialNumber ?? savedPrinter.SerialNumber;
                // Storing the new checksum makes the next sync treat this printer as unchanged
                // unless the OS data changes again.
                savedPrinter.CheckSum = printer.CheckSum;
                toUpdate.Add(savedPrinter);
            }
            else if (!cache.ContainsKey(printer.Name))
            {
                printersCache.AddOrUpdate(savedPrinter.CreateCache());
            }
        }
        else
        {
            // New entities get empty strings instead of nulls for missing optional fields.
            Log.Debug("Printer {0} is new. Sync is needed", printer.Name);
            //Insert new printer
            var newPrinter = new PrinterDeviceEntity
            {
                Name = printer.Name,
                NetworkAddress = printer.NetworkAddress ?? string.Empty,
                Type = printer.Type,
                SystemPrintQueueInfo = printer,
                Model = printer.Model ?? string.Empty,
                Manufacturer = printer.Manufacturer ?? string.Empty,
                SerialNumber = printer.SerialNumber ?? string.Empty,
                CheckSum = printer.CheckSum
            };
            toAdd.Add(newPrinter);
        }
    }

    private async Task PersistData(Dictionary<string, PrinterDeviceEntity> dbPrinters,
        List<PrinterDeviceEntity> toUpdate,
        List<PrinterDeviceEntity> toAdd,
        IPrinterDeviceEntityRepository repo,
        IIgnoredPrinterRulesFeature ignoredPrinterRulesFeature,
        CancellationToken cToken)
    {
        // Collects data for every stored printer with the flag false, then for the changed and new
        // ones with the flag true. An updated entity can therefore appear in both calls.
        var localLoadedPrinters = await networkPrinterDataCollector.CollectData(dbPrinters.Values.ToList(), false, cToken);

        var networkLoadedPrinters = await networkPrinterDataCollector.CollectData([.. toUpdate, .. toAdd], true, cToken);

        var loadedPrinters = new List<PrinterDeviceEntity>(localLoadedPrinters.Count + networkLoadedPrinters.Count);

        loadedPrinters.AddRange(localLoadedPrinters);
        loadedPrinters.AddRange(networkLoadedPrinters);

        //Run ignored printers and save changes
        await ignoredPrinterRulesFeature.ExecuteFeature([.. dbPrinters.Values.ToList(), .. toUpdate, .. toAdd, .. loadedPrinters], cToken);

        // Adds and updates are saved first, then the collected results are written with a second
        // UpdateRange and SaveChanges.
        await repo.AddRange(toAdd, cToken);

        await repo.UpdateRange(toUpdate, cToken);

        await repo.SaveChanges(cToken);

        await repo.UpdateRange(loadedPrinters, cToken);

        await repo.SaveChanges(cToken);

        // The count adds the three lists, so an entity in more than one list is counted more than
        // once.
        var completeListOfPrinters = new List<PrinterDeviceEntity>(toAdd.Count + toUpdate.Count + loadedPrinters.Count);
        completeListOfPrinters.AddRange(toAdd);
        completeListOfPrinters.AddRange(toUpdate);
        completeListOfPrinters.AddRange(loadedPrinters);

        Log.Debug("A total of {0} printers have been synchronized", completeListOfPrinters.Count);

        // Runs after both saves, so RecreateCaches reads the committed rows.
        await printersSyncCacheUtils.RecreateCaches(repo, cToken);
    }

    /// <summary>
    /// Compares by name. Stored printers absent from currentPrinters are dropped from dbPrinters,
    /// so later steps skip them, and deleted in the database. Cache entries absent from
    /// currentPrinters are evicted by their PrinterName.
    /// </summary>
    private async Task SyncRemovedPrinters(Dictionary<string, PrinterDeviceEntity> dbPrinters, Dictionary<string, EnumeratedPrinter> currentPrinters, Dictionary<string, PrinterInfo> cache, IPrinterDeviceEntityRepository repo, CancellationToken cToken)
    {
        var printersToDelete = dbPrinters
            .Where(dbPrinter => !currentPrinters.ContainsKey(dbPrinter.Key))
            .Select(dbPrinter => dbPrinter.Value)
            .ToList();

        foreach (var printer in printersToDelete.Select(r => r.Name))
        {
            Log.Debug("Removing printer {0} from the database", printer);
            // printersToDelete was materialised with ToList, so removing entries from dbPrinters
            // here does not disturb the enumeration.
            dbPrinters.Remove(printer);
        }

        var printerMemoryToDelete = cache
            .Where(p => !currentPrinters.ContainsKey(p.Key))
            .Select(p => p.Value.PrinterName);

        foreach (var memoryPrinter in printerMemoryToDelete)
        {
            Log.Debug("Removing printer {0} from the memory cache", memoryPrinter);
            printersCache.Remove(memoryPrinter);
        }

        // The database deletion runs after the in-memory steps and is saved at once, before any
        // adds or updates.
        await repo.RemoveRange(printersToDelete, cToken);

        await repo.SaveChanges(cToken);
    }

    private async Task LoadSystemPrinters(IPrinterDeviceEntityRepository repo,
        Dictionary<string, EnumeratedPrinter> currentPrinters, Dictionary<string, PrinterDeviceEntity> dbPrinters,
        CancellationToken cToken)
    {
        // The database read starts first and is only awaited after the OS enumeration, so the two
        // overlap.
        var dbPrintersTask = repo.GetAll(cToken);
        await printerLister.ListLocalPrinters(enumeratedPrinter =>
        {
            // Guards the dictionary in case the lister invokes the callback from several threads.
            lock (currentPrinters)
            {
                // An enumerated printer repeating a name overwrites the earlier entry.
                currentPrinters[enumeratedPrinter.Name] = enumeratedPrinter;
            }
        }, cToken);

        await dbPrintersTask;
        // Result is read only after the await, so this access doesn't block.
        foreach (var printer in dbPrintersTask.Result)
        {
            dbPrinters[printer.Name] = printer;
        }
    }
}
