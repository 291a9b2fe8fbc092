/*
 * Keeps a JSON file of printers used for secure print releases, keyed by printer IP address.
 * GetCache reads the file and gives an empty dictionary when the file is missing, unreadable or
 * holds null. SaveToCache reads that dictionary, adds or replaces one entry and writes the whole
 * file back. Both run under one lock; SaveToCache calls GetCache while holding it, which works
 * because C# locks can be re-entered on the same thread.
 */
using System.Text.Json;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Helpers;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Domain.Features.Contingency;

/// <summary>
/// Provides methods to interact with the contingency cache.
/// </summary>
public class ReleaserContingencyCache : IReleaserContingencyCache
{
    private readonly IFile file;
    private readonly IFileSystem fs;
    private readonly JsonSerializerOptions jsonOpts = new() { WriteIndented = true };
    private readonly object mutex = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="ReleaserContingencyCache"/> class.
    /// </summary>
    /// <param name="file">File access.</param>
    /// <param name="fs">File system.</param>
    public ReleaserContingencyCache(IFile file, IFileSystem fs)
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
            // A missing file is treated as a normal empty cache, not an error.
            if (!fs.FileExists(ServiceDefaults.SecurePrintContingencyCachePath))
            {
                return new Dictionary<string, PrinterContingencyInfo>();
            }

            try
            {
                var cacheContent = file.ReadAllText(ServiceDefaults.SecurePrintContingencyCachePath);
                var cachedData = JsonSerializer.Deserialize<Dictionary<string, PrinterContingencyInfo>>(cacheContent);
                if (cachedData != null)
                {
                    return cachedData;
                }
            }
            catch (Exception ex)
            {
                // Read or parse failures are logged and fall through to an empty cache rather than
                // reaching the caller.
                Serilog.Log.Error(ex, "Error reading secure print contingency cache");
            }

            return new Dictionary<string, PrinterContingencyInfo>();
        }
    }

    public void SaveToCache(ReleaseJobApiInput releaseInfo)
    {
        lock (mutex)
        {
            try
            {
                Serilog.Log.Debug("Adding {0} to the secure print contingency cache", releaseInfo.PrinterIPAddress);
                var cache = GetCache();
                // The name is "Manufacturer Model" only when both parts are present; a
                // manufacturer with a blank model, for example, falls back to the IP address.
                var name = !string.IsNullOrWhiteSpace(releaseInfo.PrinterManufacturer) && !string.IsNullOrWhiteSpace(releaseInfo.PrinterModel)
                                ? $"{releaseInfo.PrinterManufacturer} {releaseInfo.PrinterModel}"
                                : releaseInfo.PrinterIPAddress;
                // Keyed by IP address, so using a printer again overwrites its entry and refreshes
                // LastUse instead of adding a duplicate.
                cache[releaseInfo.PrinterIPAddress] = new PrinterContingencyInfo { Name = name, Address = releaseInfo.PrinterIPAddress, LastUse = DateTime.Now };
                string cacheContent = JsonSerializer.Serialize(cache, jsonOpts);
                file.WriteAllText(ServiceDefaults.SecurePrintContingencyCachePath, cacheContent);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the caller never sees an exception from
                // saving.
                Serilog.Log.Error(ex, "Error saving secure print contingency cache:");
            }
        }
    }
}
