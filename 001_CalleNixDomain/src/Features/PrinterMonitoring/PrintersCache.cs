/*
 * Holds the known printer queues in memory and mirrors them to the print-queues JSON file.
 * GetCache, GetCacheByName and GetCacheCopy read under mutex and return clones. ReloadCache and
 * Update replace the contents and then invoke OnChanged, which includes the debug-log callback
 * added in the constructor. File access is serialized by fileMutex: GetCurrentList reads the file
 * on first use or on demand, PersistList writes through a checked temporary file, and a file that
 * fails to parse is copied to a timestamped backup.
 */
using Newtonsoft.Json;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CalleNix.Domain.Features.PrinterMonitoring;

public class PrintersCache : IPrintersCache
{
    private readonly object fileMutex = new();
    private readonly IFile file;

    private readonly IFileSystem fs;
    private readonly IChmod chmod;
    private readonly IChown chown;

    private readonly object mutex = new();
    private bool firstLoad = true;

    public IPrintersCache.ChangesNotificationDel OnChanged { get; set; }

    /// <summary>
    /// ReloadCache replaces this reference wholesale and Update empties it in place, both under
    /// mutex.
    /// </summary>
    private Dictionary<string, PrinterInfo> cache = [];

    public PrintersCache(IFile file, IFileSystem fs, IChmod chmod, IChown chown)
    {
        OnChanged += OnChangedCallBack;
        this.file = file;
        this.fs = fs;
        this.chmod = chmod;
        this.chown = chown;
    }

    public bool GetCache(string printerId, out PrinterInfo output)
    {
        lock (mutex)
        {
            Dictionary<string, PrinterInfo> tmp = cache;

            if (!tmp.TryGetValue(printerId, out PrinterInfo value))
            {
                output = null;
                return false;
            }

            output = (PrinterInfo)value?.Clone();

            return true;
        }
    }

    public bool GetCacheByName(string printerName, out PrinterInfo output)
    {
        lock (mutex)
        {
            // If several entries share the name, the first one the dictionary enumerates is
            // returned.
            IEnumerable<KeyValuePair<string, PrinterInfo>> tmpPrinterInfo = cache.Where(p => p.Value.PrinterName == printerName).AsEnumerable();

            if (!tmpPrinterInfo.Any())
            {
                output = null;
                return false;
            }

            output = (PrinterInfo)tmpPrinterInfo.First().Value?.Clone();

            return true;
        }
    }

    public Dictionary<string, PrinterInfo> GetCacheCopy()
    {
        Dictionary<string, PrinterInfo> outPrinters = [];

        lock (mutex)
        {
            var tmpPrinters = cache;

            foreach (var item in tmpPrinters)
            {
                outPrinters[item.Key] = (PrinterInfo)item.Value.Clone();
            }
        }

        return outPrinters;
    }


    public void ReloadCache()
    {
        try
        {
            // The file is read outside mutex and only the reference swap is locked, so readers do
            // not wait on disk I/O.
            Dictionary<string, PrinterInfo> list = GetCurrentList(true);

            lock (mutex)
            {
                cache = list;
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error loading print-queues.json");
        }

        // Raised even when loading failed, in which case the cache keeps its previous contents.
        OnChanged();
    }

    public void Update(Dictionary<string, PrinterInfo> updatedPrinters)
    {
        lock (mutex)
        {
            // Cleared first, so printers missing from updatedPrinters are dropped, and each new
            // entry is stored as a clone.
            cache.Clear();

            foreach (KeyValuePair<string, PrinterInfo> printer in updatedPrinters)
            {
                cache[printer.Key] = (PrinterInfo)printer.Value.Clone();
            }
        }

        OnChanged();
    }

    private void OnChangedCallBack() => Log.Debug("Printers cache has been changed");


    public Dictionary<string, PrinterInfo> GetCurrentList(bool forceReloadFromFile)
    {
        lock (fileMutex)
        {
            // Without a forced reload the file is read only once, and later calls return a copy of
            // the in-memory cache.
            if (firstLoad || forceReloadFromFile)
            {
                firstLoad = false;
                if (!fs.FileExists(ServiceDefaults.PrintQueuesPath))
                {
                    // A missing file is created as an empty JSON object, so the read below yields
                    // an empty list.
                    file.WriteAllText(ServiceDefaults.PrintQueuesPath, "{}");
                }

                try
                {
                    Dictionary<string, PrinterInfo> l = JsonConvert.DeserializeObject<Dictionary<string, PrinterInfo>>(file.ReadAllText(ServiceDefaults.PrintQueuesPath));

                    // A file holding JSON null, or one that fails to parse, falls through to the
                    // in-memory copy after fileMutex is released.
                    if (l != null) return l;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error parsing print-queues.json");
                    BackupJson();
                }
            }
        }
        return GetCacheCopy();
    }

    public void PersistList(Dictionary<string, PrinterInfo> list)
    {
        lock (fileMutex)
        {
            try
            {
                string serializedList = System.Text.Json.JsonSerializer.Serialize(list);

                Log.Debug("Saving the updated printer list to {0}:\n{1}", ServiceDefaults.PrintQueuesPath, serializedList);

                // The list is written to a .tmp file, read back as a check and only then moved
                // over the real path. A failed write or invalid JSON therefore leaves the existing
                // file in place, and every error is logged, not rethrown.
                string tmpFile = ServiceDefaults.PrintQueuesPath + ".tmp";
                file.WriteAllText(tmpFile, serializedList);

                TestJsonFile(tmpFile);

                fs.Move(tmpFile, ServiceDefaults.PrintQueuesPath);
                // The moved file gets read and write for owner and group, and is owned by root
                // with group lpadmin.
                chmod.Set(ServiceDefaults.PrintQueuesPath, IChmod.ChmodPermissions.UserRead | IChmod.ChmodPermissions.UserWrite | IChmod.ChmodPermissions.GroupRead | IChmod.ChmodPermissions.GroupWrite);
                chown.ChangeOwner("root", "lpadmin", ServiceDefaults.PrintQueuesPath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error persisting print-queues.json");
            }
        }
    }

    private void BackupJson()
    {
        try
        {
            // The bad file is kept beside the original with a local-time suffix in
            // yy-MM-dd-HH-mm-ss format.
            string newName = ServiceDefaults.PrintQueuesPath + "-" + DateTime.Now.ToString("yy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture);

            fs.Copy(ServiceDefaults.PrintQueuesPath, newName, throwOnError: true);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error making backup for print-queues.json");
        }
    }

    private void TestJsonFile(string jsonPath)
    {
        var updatedPrinters = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, PrinterInfo>>(file.ReadAllText(jsonPath));

        // Deserializing JSON null yields null, which is turned into an exception here; malformed
        // JSON throws from the deserializer itself.
        if (updatedPrinters == null)
        {
            throw new TimeUpdateException($"print-queue is null");
        }
    }
}
