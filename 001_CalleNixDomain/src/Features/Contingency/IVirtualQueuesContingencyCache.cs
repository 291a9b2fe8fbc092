/*
 * Declares a cache with string keys, filled from pairs of printer name and network address.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Contingency;

public interface IVirtualQueuesContingencyCache
{
    Dictionary<string, PrinterContingencyInfo> GetCache();
    void SaveToCache(string printerName, string networkAddress);
}
