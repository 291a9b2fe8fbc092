/*
 * Saving stamps an expiry from the job's timer and stores the job's cache value, GetCache hands
 * out a clone or a fresh empty value, and DoCleanup drops entries that are no longer valid. All
 * access to the dictionary goes through a lock on it. Salt is a new GUID for each instance, so
 * session ids built by one instance never match those of another.
 */
using System.Collections.Concurrent;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Domain.Features.SessionMemory;

/// <summary>
/// Keeps per-session memory state for print jobs, keyed by a salted hash of the user's station or
/// by the salted user and host.
/// </summary>
public class SessionMemoryCache : ISessionMemoryCache
{
    private readonly Dictionary<string, SessionMemoryCachedValue> cache = [];

    public string Salt { get; private set; } = Guid.NewGuid().ToString();

    public void SaveCache(PrintJob job, string? sessionId = null)
    {
        JobContext.Logger.Debug("Saving new session memory cache");

        if (sessionId == null)
        {
            sessionId = GenerateSessionId(job);
        }

        lock (cache)
        {
            // Validity runs for TimerApp from now and the pending-update flag is cleared before
            // the job's cache object is stored under the session id.
            job.SessionMemory.Cache.ValidUntil = DateTime.Now + job.SessionMemory.TimerApp;
            job.SessionMemory.Cache.UpdatePending = false;

            this.cache[sessionId] = job.SessionMemory.Cache;
        }
    }

    public SessionMemoryCachedValue GetCache(PrintJob job, string? sessionId = null)
    {
        if (sessionId == null)
        {
            sessionId = GenerateSessionId(job);
        }

        lock (cache)
        {
            // A miss yields a new empty value, and callers receive a clone rather than the stored
            // instance.
            return (SessionMemoryCachedValue)this.cache.GetValueOrDefault(sessionId, new SessionMemoryCachedValue()).Clone();
        }
    }

    public void DoCleanup()
    {
        lock (cache)
        {
            Log.Debug("There is a total of {0} entities in the SessionMemoryCache", this.cache.Count);

            // instantiate separately so that the collection can be edited/removed, instead of .ForEach().
            List<string>? keysToRemove = this.cache.Where(c => !c.Value.IsValid).Select(c => c.Key).ToList();
            if (keysToRemove == null) return;
            foreach (string key in keysToRemove)
            {
                this.cache.Remove(key);
            }

            Log.Debug("A total of {0} entries have been removed from the SessionMemoryCache. Items remaining: {1}", keysToRemove.Count, this.cache.Count);
        }
    }

    public void RemoveCache(PrintJob job, string? sessionId = null)
    {
        if (sessionId == null)
        {
            sessionId = GenerateSessionId(job);
        }

        lock (cache)
        {
            this.cache.Remove(sessionId);
        }
    }

    private string GenerateSessionId(PrintJob job)
    {
        if (job.UserStationId != Guid.Empty)
        {
            // HashCode.Combine is seeded randomly for each process, so these ids hold only within
            // one run.
            return HashCode.Combine(job.UserStationId) + Salt;
        }

        // Prefixing the length of the lowercased user name keeps user and host apart, e.g. user
        // "ab" on host "c" gives "2:abc" while user "a" on host "bc" gives "1:abc".
        return $"{job.UserName.ToLower().Length}:{job.UserName.ToLower()}{job.OriginatingHost.ToLower()}" + Salt;
    }
}
