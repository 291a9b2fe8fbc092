/*
 * Keeps an in-memory blacklist of jobs, keyed by a hash of title, mono and color page counts, user
 * name and domain. Each entry expires at the time it was added plus the job's BlockDuplicateJobs
 * span. All access to the dictionary happens under a lock on it. Expired entries stay until
 * DoCleanup removes them, but IsDuplicate already treats them as absent.
 */
namespace CalleNix.Domain.Features.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using Models;
using Serilog;

public class DuplicateJobsManager : IDuplicateJobsManager
{
    private readonly Dictionary<int, DuplicatedJobEntry> jobs = new();

    public void AddJob(PrintJob job)
    {
        var jobHash = GetJobHash(job);

        lock (jobs)
        {
            // Adding a matching job again overwrites its entry, which pushes its expiry later.
            jobs[jobHash] = new DuplicatedJobEntry{ValidUntil = DateTime.Now +  job.Settings.BlockDuplicateJobs};
        }
    }
    public bool IsDuplicate(PrintJob job)
    {
        var jobHash = GetJobHash(job);

        lock (jobs)
        {
            if (!jobs.TryGetValue(jobHash, out var jobEntry) || jobEntry == null)
                return false;

            return IsValid(jobs[jobHash]);
        }
    }

    public void DoCleanup()
    {
        lock (jobs)
        {
            Log.Debug("There is a total of {0} entities in the DuplicateJobsCache", jobs.Count);

            var itemsToRemove = (from j in jobs where !IsValid(j.Value) select j.Key).ToList();

            foreach (var i in itemsToRemove)
            {
                jobs.Remove(i);
            }


            Log.Debug("A total of {0} entries have been removed from the DuplicateJobsCache. Items remaining: {1}", itemsToRemove.Count(), jobs.Count);
        }
    }

    /// <summary>
    /// Jobs that differ only in other fields, such as copies or duplex, share a hash.
    /// </summary>
    private static int GetJobHash(PrintJob job) => HashCode.Combine(job.JobTitle, job.MonoPages, job.ColorPages, job.UserInfo.Name, job.UserInfo.Domain);
    private static bool IsValid(DuplicatedJobEntry entry) => entry.ValidUntil > DateTime.Now;

    public int BlacklistCount()
    {
        lock (jobs)
        {
            return jobs.Count;
        }
    }
}

public class DuplicatedJobEntry
{
    public DateTime ValidUntil { get; set; } = DateTime.MinValue;
}
