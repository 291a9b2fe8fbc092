/*
 * Rebuilds derived state after the printer table changes. It reads every stored printer once, then
 * starts two background tasks: one passes the names to the orphaned-queue handler and the entities
 * to remote-server discovery, and the other refreshes the memory cache. The refresh pairs each
 * printer the OS lister reports with its stored entity by name and pushes a fresh cache entry.
 * RecreateCaches returns once the read completes, not when the background work finishes.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Entities.LocalSettings;
using Serilog;

namespace CalleNix.Domain.Features.PrinterMonitoring.Sync;

public class PrintersSyncCacheUtils : IPrintersSyncCacheUtils
{
    private readonly IOrphanedVirtualQueuesService orphanedVirtualQueuesService;
    private readonly IRemoteServerManager remoteServerManager;

    private readonly IPrintersCache printersCache;

    private readonly IPrinterLister lister;

    public PrintersSyncCacheUtils(IOrphanedVirtualQueuesService orphanedVirtualQueuesService,
        IRemoteServerManager remoteServerManager, IPrintersCache printersCache,
        IPrinterLister lister)
    {
        this.orphanedVirtualQueuesService = orphanedVirtualQueuesService;
        this.remoteServerManager = remoteServerManager;
        this.printersCache = printersCache;
        this.lister = lister;
    }

    /// <summary>
    /// This lock is separate from PrinterSyncSemaphore and only serialises RecreateMemoryCache
    /// calls on this instance, so a refresh can still be running after a sync has released the
    /// shared lock.
    /// </summary>
    private readonly SemaphoreSlim Semaphore = new(1, 1);

    public async Task RecreateCaches(IPrinterDeviceEntityRepository repo, CancellationToken cToken)
    {
        // The list is read once and captured by both background tasks. Because those tasks are
        // discarded, any exception they throw never reaches the caller.
        var allPrinters = await repo.GetAllAsNoTracking(cToken);


        //We are purposefully not awaiting the task, letting it run in the background so the sync and uploads continue
        _ = Task.Run(async () =>
        {
            //Orphaned queues
            await orphanedVirtualQueuesService.HandleOrphanedQueues(allPrinters.Select(p => p.Name).ToList(),
                cToken);

            //Remote servers
            remoteServerManager.FindRemoteServers(allPrinters, cToken);
        });

        //Memory cache
        _ = Task.Run(() => RecreateMemoryCache(allPrinters, cToken));
    }


    public async Task RecreateMemoryCache(List<PrinterDeviceEntity> allPrinters, CancellationToken cToken)
    {
        // The wait happens before the try, so a cancelled wait throws without reaching the Release
        // in finally for a slot it never took.
        await Semaphore.WaitAsync(cToken);
        var dict = new Dictionary<string, PrinterDeviceEntity>();
        foreach (var printer in allPrinters)
        {
            // Indexer assignment means a duplicate name keeps the last entity in the list instead
            // of throwing.
            dict[printer.Name] = printer;
        }

        try
        {
            await lister.ListLocalPrinters(enumeratedPrinter =>
            {
                PrinterInfo? cache = null;
                // Guards the lookup and the SystemPrintQueueInfo write in case the callback runs
                // concurrently. The cache insertion happens after the lock is released.
                lock (dict)
                {
                    // Enumerated printers with no stored entity are skipped, so only printers
                    // already in the database reach the cache.
                    if (dict.TryGetValue(enumeratedPrinter.Name, out var printer) && printer != null)
                    {
                        printer.SystemPrintQueueInfo = enumeratedPrinter;
                        cache = printer.CreateCache();
                    }
                }

                if (cache != null)
                {
                    printersCache.AddOrUpdate(cache);
                }
            }, cToken);
        }
        catch (Exception e)
        {
            // Lister failures are logged and swallowed, and entries added before the failure stay
            // in the cache.
            Log.Error(e, "Failed to recreate memory cache");
        }
        finally
        {
            Semaphore.Release();
        }
    }
}
