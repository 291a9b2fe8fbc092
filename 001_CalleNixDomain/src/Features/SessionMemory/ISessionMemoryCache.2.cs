/*
 * Declares save, get and remove of session memory per print job, each with an optional session id
 * that defaults to null, plus cleanup.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.SessionMemory;

public interface ISessionMemoryCache
{
    void SaveCache(PrintJob job, string sessionId = null);
    SessionMemoryCachedValue GetCache(PrintJob job, string sessionId = null);
    void RemoveCache(PrintJob job, string sessionId = null);
    void DoCleanup();
}
