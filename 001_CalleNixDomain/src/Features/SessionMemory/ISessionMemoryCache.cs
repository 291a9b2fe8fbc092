using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.SessionMemory;

/// <summary>
/// A manager to handle an authentication session cache.
/// </summary>
public interface ISessionMemoryCache
{
    /// <summary>
    /// Save information in cache for the given job.
    /// </summary>
    void SaveCache(PrintJob job, string sessionId = null);

    /// <summary>
    /// Get last authentication info for the given job.
    /// </summary>
    SessionMemoryCachedValue GetCache(PrintJob job, string sessionId = null);

    /// <summary>
    /// Removes the owner cache from the system.
    /// </summary>
    void RemoveCache(PrintJob job, string sessionId = null);

    /// <summary>
    /// Do memory cache cleanup when timeout expires.
    /// </summary>
    void DoCleanup();
}
