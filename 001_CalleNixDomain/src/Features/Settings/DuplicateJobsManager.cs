/*
 * Records recent jobs, keyed by a hash of title, mono and color page counts, user name and domain,
 * each entry valid until a deadline. Expired entries stay in the dictionary and are treated as
 * absent until DoCleanup removes them. All access is serialized by locking the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Domain.Features.Settings;

public class DuplicateJobsManager : IDuplicateJobsManager {
    private readonly Dictionary<int, DuplicatedJobEntry> jobs = [];

    public void AddJob(PrintJob job) {
        var key = GetJobHash(job);
        lock (jobs) {
            // Adding an existing key overwrites its entry, which moves its deadline to now plus
            // the window.
            jobs[key] = new() {
                ValidUntil = DateTime.Now + job.Settings.BlockDuplicateJobs
            };
        }
    }

    public bool IsDuplicate(PrintJob job) {
        var key = GetJobHash(job);
        lock (jobs) {
            if (!jobs.TryGetValue(key, out var value)) {
                return false;
            }

            if (value == null) {
                return false;
            }
            
            // A key that is present but whose deadline has passed still returns false.
            return IsValid(jobs[key]);
        }
    }

    public void DoCleanup() {
        lock (jobs) {
            Log.Debug("There is a total of {0} entities in the DuplicateJobsCache", jobs.Count);
            var l = jobs.Where(j => !IsValid(j.Value)).Select(j => j.Key).ToList();
            foreach (var k in l) {
                jobs.Remove(k);
            }

            Log.Debug("A total of {0} entries have been removed from the DuplicateJobsCache. Items remaining: {1}", l.Count, jobs.Count);
        }
    }

    private static int GetJobHash(PrintJob job) {
        // HashCode.Combine gives an int. Different jobs whose values hash alike share an entry.
        // The hash is seeded per process, so keys have no meaning across restarts.
        return HashCode.Combine(job.JobTitle, job.MonoPages, job.ColorPages, job.UserInfo.Name, job.UserInfo.Domain);
    }

    private static bool IsValid(DuplicatedJobEntry entry) {
        return entry.ValidUntil > DateTime.Now;
    }

    public int BlacklistCount() {
        lock (jobs) {
            return jobs.Count;
        }
    }
}

public class DuplicatedJobEntry {
    public System.DateTime ValidUntil { get; set; } = DateTime.MinValue;
}
