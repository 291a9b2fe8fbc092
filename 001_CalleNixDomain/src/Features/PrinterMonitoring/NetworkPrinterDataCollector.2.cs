/*
 * Fills in hardware details for network printers by asking the print host about their addresses.
 * It then writes the results onto the device entities, into the shared printer cache and back to
 * the host database. The public CollectData picks the printers that are due for a refresh, and the
 * private overload queries the host in batches of 50. Any address the host missed is retried one
 * at a time through GetPrinterV2, and both passes append to one shared list of host results under
 * a lock. PersistData matches those results to entities by network address, changing the caller's
 * entity objects in place.
 */
using Microsoft.Extensions.Options;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Entities.LocalSettings;
using CalleNix.Domain.Models.Settings;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalleNix.Domain.Commons.Exceptions;

namespace CalleNix.Domain.Features.PrinterMonitoring;

public class NetworkPrinterDataCollector : INetworkPrinterDataCollector
{
    private readonly IHostHttpClient                                 hostHttpClient;
    private readonly IPrintersCache                                 printersCache;
    private readonly IOptionsMonitor<AgentSettings>                 settings;
    private readonly IHostPrinterDatabase                           hostPrinterDatabase;

    public NetworkPrinterDataCollector(IHostHttpClient                                 hostHttpClient,
                                       IPrintersCache                                 printersCache,
                                       IOptionsMonitor<AgentSettings>                 settings,
                                       IHostPrinterDatabase                           hostPrinterDatabase)
    {
        this.hostHttpClient           = hostHttpClient;
        this.printersCache            = printersCache;
        this.settings                 = settings;
        this.hostPrinterDatabase      = hostPrinterDatabase;
    }

    /// <summary>
    /// Returns the subset of printers selected for refresh; those same objects are updated in
    /// place, so the caller's list sees the new data too. If selection or collection throws, the
    /// error is logged and an empty list is returned.
    /// </summary>
    public async Task<List<PrinterDeviceEntity>> CollectData(List<PrinterDeviceEntity> printers
                                                           , bool                      forceLoadNetworkPrinter
                                                           , CancellationToken         cToken)
    {
        try
        {
            var toUpdate = GetPrintersToUpdate(printers, forceLoadNetworkPrinter);

            // Skips all host calls when no printer is due.
            if (toUpdate.Count > 0)
            {
                await CollectData(toUpdate, cToken);
            }

            return toUpdate;
        }
        catch (Exception err)
        {
            Log.Error(err, "Failed to collect printer data");
        }

        return new List<PrinterDeviceEntity>();
    }

    /// <summary>
    /// With 120 printers, Chunk gives batches of 50, 50 and 20, each sent as one GetPrinters
    /// request, and the batches run in parallel. A failing batch is only logged, so its printers
    /// fall through to the per-address retry below. Results with a null entry or a blank
    /// AddressName are dropped, since every later match is by AddressName.
    /// </summary>
    private async Task CollectData(List<PrinterDeviceEntity> toUpdate, CancellationToken cToken)
    {
        var foundPrinters = new List<HostFoundPrinters>();
        await Parallel.ForEachAsync(
                                    toUpdate.Chunk(50),
                                    async (chunk, tkn) =>
                                    {
                                        try
                                        {
                                            var queries = chunk.Select(p => new HostGetPrintersQuery()
                                                                        {
                                                                            AddressName = p.NetworkAddress
                                                                        });
                                            var foundOnHost = await hostHttpClient.GetPrinters(queries.ToList(), cToken);
                                            // The parallel bodies share this List, which is not
                                            // thread-safe, so every add goes through the lock.
                                            lock (foundPrinters)
                                            {
                                                foundPrinters.AddRange(foundOnHost.FoundPrinters.Where(p => p != null && !string.IsNullOrWhiteSpace(p.AddressName)));
                                            }
                                        }
                                        catch (Exception err)
                                        {
                                            Log.Error(err, "Error loading printer data");
                                        }
                                    });

        // List.Contains uses ordinal, case-sensitive string equality, so an address the host
        // returns in a different letter case counts as not found.
        var foundIps      = foundPrinters.Select(p => p.AddressName).ToList();
        var notFoundOnHost = toUpdate.Where(p => foundIps.Contains(p.NetworkAddress) == false).ToList();


        // The retry must finish before PersistData so that printers recovered through GetPrinterV2
        // are written as well.
        await TryLoadNotFoundPrinters(notFoundOnHost, foundPrinters, cToken);
        PersistData(toUpdate, foundPrinters, cToken);
    }

    /// <summary>
    /// Addresses are split into groups of 10 that run in parallel, while addresses within one group
    /// are requested one after another, each in its own GetPrinterV2 call. A non-success result is
    /// turned into an exception so it takes the same log-and-skip path as a transport error. That
    /// printer then gets no update and keeps its old LastSync.
    /// </summary>
    private async Task TryLoadNotFoundPrinters(List<PrinterDeviceEntity> notFoundPrinters, List<HostFoundPrinters> foundPrinters, CancellationToken cToken)
    {
        await Parallel.ForEachAsync(
                                    notFoundPrinters.Select(n => n.NetworkAddress).Chunk(10),
                                    async (chunk, tkn) =>
                                    {
                                        foreach (var notFoundAddress in chunk)
                                        {
                                            try
                                            {
                                                Log.Debug("Printer \"{0}\" was not found in the TORRELIO Print Host. Now trying to get the printer from the TORRELIO Print Host's cache", notFoundAddress);
                                                var printer = await hostHttpClient.GetPrinterV2(new[] { notFoundAddress }, cToken);

                                                if (printer.Result != HostRequestResult.Success)
                                                {
                                                    throw new TimeUpdateException("Error on GetPrinterv2 " + printer.ErrorDescription );
                                                }

                                                lock (foundPrinters)
                                                {
                                                    // PrinterDevice is added as returned; PersistData
                                                    // skips a null entry.
                                                    foundPrinters.Add(printer.PrinterDevice);
                                                }
                                            }
                                            catch (Exception err)
                                            {
                                                Log.Error(err, "Error loading printer data. The printer is offline: \"{0}\"", notFoundAddress);
                                            }
                                        }
                                    });
    }

    /// <summary>
    /// Every entity with exactly the address of a host result is updated, so two printer queues
    /// pointing at one device both get the data. LastSync is stamped with the current UTC time,
    /// which keeps GetPrintersToUpdate from picking the printer again until the query interval
    /// passes. Null text fields from the host are stored as empty strings.
    /// </summary>
    private void PersistData(List<PrinterDeviceEntity> toUpdate, List<HostFoundPrinters> foundPrinters, CancellationToken cToken)
    {
        var updatedPrinterInfo = new List<PrinterInfo>();
        foreach (var foundPrinter in foundPrinters)
        {
            if (foundPrinter == null) continue;

            foreach (var devicePrinter in toUpdate.Where(p => p.NetworkAddress == foundPrinter.AddressName))
            {
                devicePrinter.LastSync       = DateTime.UtcNow;
                devicePrinter.MacAddress     = foundPrinter.MacAddress ?? string.Empty;
                devicePrinter.Manufacturer   = foundPrinter.Manufacturer ?? string.Empty;
                devicePrinter.Model          = foundPrinter.Model ?? string.Empty;
                devicePrinter.SerialNumber   = foundPrinter.SerialNumber ?? string.Empty;
                devicePrinter.IsScan         = foundPrinter.IsScan;
                devicePrinter.IsDuplex       = foundPrinter.IsDuplex;
                devicePrinter.IsCopier       = foundPrinter.IsCopier;
                devicePrinter.IsColor        = foundPrinter.IsColor;
                devicePrinter.IsFax          = foundPrinter.IsFax;

                // The cache is keyed by printer name. Without a cache entry the entity still gets
                // its new data, but nothing is queued for the host database.
                if (!printersCache.GetCacheByName(devicePrinter.Name, out var cache)) continue;
                
                if(cache != null)
                {
                    cache.MacAddress   = foundPrinter.MacAddress ?? string.Empty;
                    cache.Manufacturer = foundPrinter.Manufacturer ?? string.Empty;
                    cache.Model        = foundPrinter.Model ?? string.Empty;
                    cache.SerialNumber = foundPrinter.SerialNumber ?? string.Empty;
                    cache.IsScan       = foundPrinter.IsScan;
                    cache.IsDuplex     = foundPrinter.IsDuplex;
                    cache.IsCopier     = foundPrinter.IsCopier;
                    cache.IsColor      = foundPrinter.IsColor;
                    cache.IsFax        = foundPrinter.IsFax;

                    // cache is the instance PrintersCache holds, so the writes above already
                    // changed the cached object; AddOrUpdate stores it again under its Id and
                    // PrinterName.
                    printersCache.AddOrUpdate(cache!);
                    updatedPrinterInfo.Add(cache);
                }
            }
        }

        PersistDataOnTorrelioPrintHost(updatedPrinterInfo, cToken);
    }

    /// <summary>
    /// Only network printers with a non-blank address qualify. Without force, a printer is due when
    /// its last sync is at least SNMPQueryInterval minutes old: with an interval of 30, one synced
    /// 20 minutes ago is skipped and one synced 45 minutes ago is picked. The interval is read
    /// through CurrentValue while the query runs, so a settings change applies on the next call.
    /// </summary>
    private List<PrinterDeviceEntity> GetPrintersToUpdate(List<PrinterDeviceEntity> printers, bool forceLoadNetworkPrinter)
    {
        var query = printers.Where(p => p.Type                  == PrinterType.Network && string.IsNullOrWhiteSpace(p.NetworkAddress) == false);
        if (!forceLoadNetworkPrinter)
        {
            query = query.Where(printer => (DateTime.UtcNow - printer.LastSync).TotalMinutes >= settings.CurrentValue.SNMPQueryInterval);
        }

        return query.ToList();
    }

    /// <summary>
    /// Records are sent in chunks of 20. Chunks are handled in parallel, and records within one
    /// chunk are written one at a time.
    /// </summary>
    private void PersistDataOnTorrelioPrintHost(List<PrinterInfo> toUpdateOnHost
                                         , CancellationToken cToken)
    {
        Parallel.ForEachAsync(
                              toUpdateOnHost.Chunk(20),
                              async (chunk, tkn) =>
                              {
                                  foreach (var chk in chunk)
                                  {
                                      await hostPrinterDatabase.AddPrinterToHostDatabase(chk, cToken);
                                  }
                              });
    }
}
