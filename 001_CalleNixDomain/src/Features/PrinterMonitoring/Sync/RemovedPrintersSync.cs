/*
 * Removes a batch of named printers from the database and the memory cache, then rebuilds derived
 * caches from what remains. The batch holds the shared PrinterSyncSemaphore, so it can't
 * interleave with the timed sync, and it resolves the repository from a fresh DI scope. Each name
 * is deleted independently: a failure for one is logged and the loop moves on to the next.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Domain.Models.Entities.LocalSettings;
using Serilog;

namespace CalleNix.Domain.Features.PrinterMonitoring.Sync;

public class RemovedPrintersSync : IRemovedPrintersSync
{
    private readonly IServiceScopeFactory scopeFactory;
    private readonly IPrintersCache printersCache;
    private readonly IPrintersSyncCacheUtils printersSyncCacheUtils;

    public RemovedPrintersSync(IServiceScopeFactory scopeFactory, IPrintersCache printersCache, IPrintersSyncCacheUtils printersSyncCacheUtils)
    {
        this.scopeFactory = scopeFactory;
        this.printersCache = printersCache;
        this.printersSyncCacheUtils = printersSyncCacheUtils;
    }


    public async Task RemovePrinter(List<string> removedPrinters, CancellationToken cToken)
    {
        // The lock is acquired before the try, so a cancelled wait throws to the caller and skips
        // the Release in finally.
        await PrinterSyncSemaphore.Semaphore.WaitAsync(cToken);
        try
        {
            var sw = new Stopwatch();
            sw.Start();
            // The scope is disposed when this method exits, after RecreateCaches returns. The
            // background tasks RecreateCaches starts only use the printer list it already loaded,
            // not this repository.
            using var scope = scopeFactory.CreateScope();
            var repo = scope.ServiceProvider
                .GetRequiredService<IPrinterDeviceEntityRepository>();
            //Update memory printer cache
            foreach (var printer in removedPrinters)
            {
                await RemovePrinter(printer, repo, cToken);
            }
            
            // Runs once after the whole loop rather than per printer, and still runs when some
            // deletions failed.
            await printersSyncCacheUtils.RecreateCaches(repo, cToken);
            sw.Stop();
            Log.Debug("Finished removing printer. Duration {0}ms", sw.ElapsedMilliseconds);
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to remove printers");
        }
        finally
        {
            PrinterSyncSemaphore.Semaphore.Release();
        }
    }


    private async Task RemovePrinter(string printerName, IPrinterDeviceEntityRepository repo, CancellationToken cToken)
    {
        try
        {
            //Delete printer from database
            Log.Debug("Removing printer {0} from the database", printerName);
            // Deletion comes before cache eviction, so if DeleteByName throws, the cache entry is
            // left in place.
            await repo.DeleteByName(printerName, cToken);
            
            Log.Debug("Removing printer {0} from the memory cache", printerName);
            printersCache.Remove(printerName);
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to remove printer: {0}", printerName);
        }
    }
}
