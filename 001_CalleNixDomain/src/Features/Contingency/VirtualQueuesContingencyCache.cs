/*
 * Keeps a JSON file of printers reached through virtual queues, keyed by network address. It
 * follows the same read and write pattern as the secure print cache but has its own path and lock.
 * GetCache yields an empty dictionary for a missing, unreadable or null file. SaveToCache re-reads
 * the file under the lock, sets one entry and rewrites the whole file. The nested GetCache call
 * takes the lock again, which C# allows on the same thread.
 */
using System.Text.Json;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Helpers;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Contingency;

/// <summary>
/// Provides methods to interact with the contingency cache.
/// </summary>
public class VirtualQueuesContingencyCache : IVirtualQueuesContingencyCache
{
    private readonly IFile file;
    private readonly IFileSystem fs;
    private readonly JsonSerializerOptions jsonOpts = new() { WriteIndented = true };
    private readonly object mutex = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="VirtualQueuesContingencyCache"/> class.
    /// </summary>
    /// <param name="file">File access.</param>
    /// <param name="fs">File system.</param>
    public VirtualQueuesContingencyCache(IFile file, IFileSystem fs)
    {
        this.file = file;
        this.fs = fs;
    }

    /// <summary>
    /// Retrieves the contingency cache.
    /// </summary>
    /// <returns>The contingency cache.</returns>
    public Dictionary<string, PrinterContingencyInfo> GetCache()
    {
        lock (mutex)
        {
            // No file yet means an empty cache.
            if (!fs.FileExists(ServiceDefaults.VirtualQueuesContingencyCachePath))
            {
                return new Dictionary<string, PrinterContingencyInfo>();
            }

            try
            {
                var cacheContent = file.ReadAllText(ServiceDefaults.VirtualQueuesContingencyCachePath);
                var cachedData = JsonSerializer.Deserialize<Dictionary<string, PrinterContingencyInfo>>(cacheContent);
                if (cachedData != null)
                {
                    return cachedData;
                }
            }
            catch (Exception ex)
            {
                // Errors here reach no caller; an empty dictionary is returned instead.
                Serilog.Log.Error(ex, "Error reading virtual queues contingency cache");
            }

            return new Dictionary<string, PrinterContingencyInfo>();
        }
    }

    public void SaveToCache(string printerName, string networkAddress)
    {
        lock (mutex)
        {
            try
            {
                Serilog.Log.Debug("Adding {0} to the virtual queues contingency cache", networkAddress);
                var cache = GetCache();
                // A known address has its name and LastUse overwritten; a new address adds one
                // entry.
                cache[networkAddress] = new PrinterContingencyInfo { Name = printerName, Address = networkAddress, LastUse = DateTime.Now };
                string cacheContent = JsonSerializer.Serialize(cache, jsonOpts);
                file.WriteAllText(ServiceDefaults.VirtualQueuesContingencyCachePath, cacheContent);
            }
            catch (Exception ex)
            {
                // Any failure in reading, serializing or writing is logged and swallowed.
                Serilog.Log.Error(ex, "Error saving secure print contingency cache");
            }
        }
    }
}
