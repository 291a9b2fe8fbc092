/*
 * Stores recently used contingency printers as an indented JSON dictionary keyed by printer IP
 * address, in the file at ServiceDefaults.SecurePrintContingencyCachePath. GetCache reads the
 * whole file on each call. It returns an empty dictionary when the file is absent, cannot be read,
 * or deserializes to null. SaveToCache reads the cache, adds or replaces one entry and writes the
 * whole file back, all under the same lock.
 */
using System.Text.Json;

using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

using Serilog;

namespace CalleNix.Domain.Features.Contingency;

public class ReleaserContingencyCache : IReleaserContingencyCache
{
    private readonly IFile file;
    private readonly IFileSystem fs;    
    private readonly JsonSerializerOptions jsonOpts = new() { WriteIndented = true };
    /// <summary>
    /// SaveToCache calls GetCache while it already holds this lock; C# monitor locks are reentrant
    /// on the same thread, so the nested lock does not block.
    /// </summary>
    private readonly object mutex = new();

    public ReleaserContingencyCache(IFile file, IFileSystem fs)
    {
        this.file = file;
        this.fs = fs;
    }

    public Dictionary<string, PrinterContingencyInfo> GetCache()
    {
        lock (mutex)
        {
            if (fs.FileExists(ServiceDefaults.SecurePrintContingencyCachePath))
            {
                try
                {
                    var obj = JsonSerializer.Deserialize<Dictionary<string, PrinterContingencyInfo>>(file.ReadAllText(ServiceDefaults.SecurePrintContingencyCachePath));

                    if (obj != null)
                    {
                        return obj;
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged. A corrupt file reads as an empty cache, so the
                    // next save overwrites it with a single entry.
                    Log.Error("Error reading secure print contingency cache: {0}", ex.Message);                    
                }
            }

            return new Dictionary<string, PrinterContingencyInfo>();
        }       
    }

    public void SaveToCache(ReleaseJobApiInput releaseInfo)
    {        
        lock(mutex)
        {
            try
            {
                Log.Debug("Adding {0} to the secure print contingency cache", releaseInfo.PrinterIPAddress);
                var cache = GetCache();

                string printerName;

                // Example: manufacturer "M" and model "X" give the name "M X"; if either is blank,
                // the IP address is used as the name.
                if (!string.IsNullOrWhiteSpace(releaseInfo.PrinterManufacturer) && !string.IsNullOrWhiteSpace(releaseInfo.PrinterModel))
                {
                    printerName = $"{releaseInfo.PrinterManufacturer} {releaseInfo.PrinterModel}";                  
                }
                else
                {
                    printerName = releaseInfo.PrinterIPAddress;
                }

                // Keying by IP means a repeat release to the same printer updates its name and
                // LastUse instead of adding a second entry.
                cache[releaseInfo.PrinterIPAddress] = new PrinterContingencyInfo
                {
                    Name = printerName,
                    Address = releaseInfo.PrinterIPAddress,
                    LastUse = DateTime.Now
                };

                string json = JsonSerializer.Serialize(cache, jsonOpts);
                file.WriteAllText(ServiceDefaults.SecurePrintContingencyCachePath, json);
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the caller sees no exception from
                // saving the cache.
                Log.Error("Error saving secure print contingency cache: {0}", ex.Message);
            }
        }
    }  
}
