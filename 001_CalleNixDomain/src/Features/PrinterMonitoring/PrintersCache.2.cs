/*
 * Keeps printer info in memory under two keys, printer id and printer name, with both dictionaries
 * pointing at the same PrinterInfo objects and every access taken under one lock. Lookups by id,
 * name or address hand out the stored instance itself. The Copy variants instead return what Clone
 * produces.
 */
using CalleNix.Domain.Models;
using System.Collections.Generic;

namespace CalleNix.Domain.Features.PrinterMonitoring;

public class PrintersCache : IPrintersCache
{
    private readonly object                        mutex        = new();
    private readonly Dictionary<string, PrinterInfo> cacheById    = new();
    private readonly Dictionary<string, PrinterInfo> cacheByName  = new();

    /// <summary>
    /// Returns false both when the id is absent and when a null is stored under it.
    /// </summary>
    public bool GetCacheById(string printerId, out PrinterInfo? output)
    {
        lock (mutex)
        {
            if (!cacheById.TryGetValue(printerId, out var cached) || cached == null)
            {
                output = null;
                return false;
            }

            output = cached;
            return true;
        }
    }

    public bool GetCacheByName(string printerName, out PrinterInfo? output)
    {
        lock (mutex)
        {
            if (!cacheByName.TryGetValue(printerName, out var cached) || cached == null)
            {
                output = null;
                return false;
            }

            output = cached;
            return true;
        }
    }
    
    /// <summary>
    /// Scans the id dictionary linearly and returns the first printer whose address matches
    /// exactly. When several printers share one address, the dictionary's enumeration order decides
    /// which one is returned.
    /// </summary>
    public bool GetByAddress(string networkAddress, out PrinterInfo? output)
    {
        lock (mutex)
        {
            foreach (var printer in cacheById.Values)
            {
                if (printer.NetworkAddress == networkAddress)
                {
                    output = printer;
                    return true;
                }
            }
        }
        
        output = null;
        return false;
      
    }

    public Dictionary<string, PrinterInfo> GetAllCacheByIdCopy()
    {
        var copy = new Dictionary<string, PrinterInfo>();
        lock (mutex)
        {
            foreach (var cached in cacheById)
            {
                copy[cached.Key] = (PrinterInfo)cached.Value.Clone();
            }
        }

        return copy;
    }

    /// <summary>
    /// The dictionary is new, but its values are the cached PrinterInfo objects themselves, so
    /// changes to them show up in the cache.
    /// </summary>
    public Dictionary<string, PrinterInfo> GetAllCacheById()
    {
        lock (mutex)
        {
            return new Dictionary<string, PrinterInfo>(cacheById);
        }
    }

    public Dictionary<string, PrinterInfo> GetAllCacheByName()
    {
        lock (mutex)
        {
            return new Dictionary<string, PrinterInfo>(cacheByName);
        }
    }

    /// <summary>
    /// Overwrites any entry with the same Id or PrinterName. Writing both maps under the lock keeps
    /// readers from seeing one map updated without the other.
    /// </summary>
    public void AddOrUpdate(PrinterInfo printerInfo)
    {
        lock (mutex)
        {
            cacheById[printerInfo.Id]               = printerInfo;
            cacheByName[printerInfo.PrinterName]    = printerInfo;
        }
    }

    /// <summary>
    /// Removal is driven by name; the id entry is found through the removed object's Id.
    /// </summary>
    public void Remove(string printerName)
    {
        lock (mutex)
        {
            if (cacheByName.Remove(printerName, out var cached))
            {
                cacheById.Remove(cached.Id);
            }
        }
    }

    public bool GetCacheByIdCopy(string printerId, out PrinterInfo? output)
    {
        lock (mutex)
        {
            if (!cacheById.TryGetValue(printerId, out var cached) || cached == null)
            {
                output = null;
                return false;
            }

            output = (PrinterInfo)cached.Clone();
            return true;
        }
    }
}
