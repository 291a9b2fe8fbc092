using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PrinterMonitoring;

/// <summary>
/// In memory storage of our printer information for telemetry gathering.
/// </summary>
public interface IPrintersCache
{
    /// <summary>
    /// Notifies the parent when the printer list has been changed.
    /// </summary>
    ChangesNotificationDel OnChanged { get; set; }

    /// <summary>
    /// Nested in the interface, so it is referenced as IPrintersCache.ChangesNotificationDel.
    /// OnChanged is a settable property: assigning with = replaces every earlier subscriber, while
    /// += adds one. Invoking it while null throws, so a raiser must check it first.
    /// </summary>
    public delegate void ChangesNotificationDel();

    /// <summary>
    /// Updates the properties from printer if it exists.
    /// </summary>
    void Update(Dictionary<string, PrinterInfo> updatedPrinters);

    /// <summary>
    /// Returns cache copy.
    /// </summary>
    bool GetCache(string printerId, out PrinterInfo output);

    /// <summary>
    /// Gets the cache based on the printer name instead of id.
    /// </summary>
    bool GetCacheByName(string printerName, out PrinterInfo output);

    /// <summary>
    /// Returns cache copy.
    /// </summary>
    Dictionary<string, PrinterInfo> GetCacheCopy();

    /// <summary>
    /// Reloads the cache from file.
    /// </summary>
    void ReloadCache();

    /// <summary>
    /// Save latest list to file.
    /// </summary>
    /// <param name="list">The printer list to persist.</param>
    void PersistList(Dictionary<string, PrinterInfo> list);

    /// <summary>
    /// Get the latest cache in memory.
    /// </summary>
    Dictionary<string, PrinterInfo> GetCurrentList(bool forceReloadFromFile);
}
