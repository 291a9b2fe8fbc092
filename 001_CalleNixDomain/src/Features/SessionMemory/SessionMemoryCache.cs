/*
 * Holds session cache values in a dictionary shared by all callers of this instance, locking on
 * the dictionary itself. Entries are keyed by a given session id or, if none is given, by one
 * derived from the user name, the originating host and a per-instance salt. Each save stamps an
 * expiry from the job's timer, reads return a cloned value, and DoCleanup drops entries that are
 * no longer valid.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleNix.Domain.Features.SessionMemory
{
    public class SessionMemoryCache : ISessionMemoryCache
    {
        private readonly Dictionary<string, SessionMemoryCachedValue> cache = new();
        public string Salt { get; private set; } = Guid.NewGuid().ToString();

        public void SaveCache(PrintJob job, string? sessionId = null)
        {
            JobContext.Logger.Debug("Saving new session memory cache");
            sessionId ??= this.GenerateSessionId(job);

            lock (this.cache)
            {
                // ValidUntil is reset from the current time on every save, so saving extends the
                // entry: with a TimerApp of 300 s, a save at 10:00:00 keeps it valid until
                // 10:05:00.
                job.SessionMemory.Cache.ValidUntil = DateTime.Now + job.SessionMemory.TimerApp;
                job.SessionMemory.Cache.UpdatePending = false;
                this.cache[sessionId] = job.SessionMemory.Cache;
            }
        }

        public SessionMemoryCachedValue GetCache(PrintJob job, string? sessionId = null)
        {
            sessionId ??= this.GenerateSessionId(job);

            lock (this.cache)
            {
                // A session that is not in the cache yields a new default value rather than null.
                return this.cache.GetValueOrDefault(sessionId, new SessionMemoryCachedValue()).Clone();
            }
        }

        public void DoCleanup()
        {
            lock (this.cache)
            {
                Log.Debug("There is a total of {0} entities in the SessionMemoryCache", this.cache.Count);
                // Expired keys are gathered into a list first, because removing entries from a
                // dictionary while enumerating it would throw.
                var expired = this.cache.Where((c) => !c.Value.IsValid).Select((c) => c.Key).ToList();
                if (expired == null)
                    return;

                for (int i = 0; i < expired.Count; i++)
                {
                    this.cache.Remove(expired[i]);
                }

                Log.Debug("A total of {0} entries have been removed from the SessionMemoryCache. Items remaining: {1}", expired.Count, this.cache.Count);
            }
        }

        public void RemoveCache(PrintJob job, string? sessionId = null)
        {
            sessionId ??= this.GenerateSessionId(job);

            lock (this.cache)
            {
                this.cache.Remove(sessionId);
            }
        }

        /// <summary>
        /// The salt is new for each instance, so these keys do not survive a restart.
        /// </summary>
        private string GenerateSessionId(PrintJob job) =>
                $"{job.UserName.ToLower().Length}:{job.UserName.ToLower()}{job.OriginatingHost.ToLower()}" + this.Salt;
    }
}
