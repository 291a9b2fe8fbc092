/*
 * Keeps legacy job accounting info by job id for a short time, with all access under a lock on the
 * dictionary. Entries are added, taken out once by TryPopJobAccountingInfo, and dropped by
 * DoCleanup once they are more than 10 minutes old.
 */
using System;
using System.Collections.Generic;
using CalleNix.Domain.Legacy.Models;

namespace CalleNix.Domain.Legacy.Cache
{
    public class JobLegacyCache : IJobLegacyCache
    {
        private readonly Dictionary<uint, (JobAccountingInfo jobAccountingInfo, DateTimeOffset timestamp)> jobAccounting;

        public JobLegacyCache()
        {
            jobAccounting = new Dictionary<uint, (JobAccountingInfo jobAccountingInfo, DateTimeOffset timestamp)>();
        }

        /// <summary>
        /// Adds a new JobAccountingInfo instance to cache
        /// </summary>
        public void AddJobAccountingInfo(JobAccountingInfo jobAccountingInfo)
        {
            lock (jobAccounting)
            {
                // Adding an id that is already present replaces the entry and restarts its
                // timestamp. The id is cast to uint to match the lookup key.
                jobAccounting[(uint)jobAccountingInfo.JobId] = new(jobAccountingInfo, DateTimeOffset.UtcNow);
            }
        }

        /// <summary>
        /// Retrieves the JobAccountingInfo entry in the cache that matches the jobId and removes it
        /// </summary>
        public bool TryPopJobAccountingInfo(uint jobId, out JobAccountingInfo info)
        {
            lock (jobAccounting)
            {
                // An entry whose info is null stays in place and is reported as not found; only
                // DoCleanup removes it.
                if (jobAccounting.TryGetValue(jobId, out var record) && record.jobAccountingInfo != null)
                {
                    jobAccounting.Remove(jobId);
                    info = record.jobAccountingInfo;
                    return true;
                }
            }
            info = null;
            return false;
        }

        public void DoCleanup()
        {
            lock (jobAccounting)
            {
                var keysRemove = new List<uint>();
                // Entries stamped before now minus 10 minutes are removed, e.g. one added 11
                // minutes ago goes and one added 9 minutes ago stays. Keys are collected first and
                // removed in a second loop, so the dictionary is not changed while it is
                // enumerated.
                var removeMax = DateTimeOffset.UtcNow.AddMinutes(-10.0);
                foreach (var kv in jobAccounting)
                {
                    if (kv.Value.timestamp < removeMax)
                        keysRemove.Add(kv.Key);
                }

                foreach (var key in keysRemove)
                {
                    jobAccounting.Remove(key);
                }
            }
        }
    }
}
