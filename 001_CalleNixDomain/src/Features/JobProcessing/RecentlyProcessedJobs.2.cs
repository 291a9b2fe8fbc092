/*
 * Keeps an in-memory record of job ids with the local time each was last added, so callers can ask
 * whether a job was handled in the last five minutes. Every member locks the same dictionary, so
 * calls from different threads don't interleave. Entries only leave through RemoveJob or
 * DoCleanup.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleNix.Domain.Features.JobProcessing
{
    public class RecentlyProcessedJobs : IRecentlyProcessedJobs
    {
        /// <summary>
        /// Maps each job id to the time of its latest AddJob, and is also the lock object for every
        /// member.
        /// </summary>
        private readonly Dictionary<string, DateTime> jobs = new Dictionary<string, DateTime>();

        public void AddJob(string jobId)
        {
            lock (jobs)
            {
                // The indexer overwrites, so adding an id that is already present just refreshes
                // its timestamp instead of throwing.
                jobs[jobId] = DateTime.Now;
            }
        }

        public void DoCleanup()
        {
            lock (jobs)
            {
                Log.Debug("There is a total of {0} entities in the RecentlyProcessedJobs cache", jobs.Count);

                // ToList takes a snapshot first, so the removals below don't change the dictionary
                // while it is being enumerated.
                var outDatedJobs = jobs.Where(c => DateTime.Now.Subtract(c.Value).TotalMinutes >= 5).ToList();

                if (outDatedJobs == null)
                {
                    return;
                }

                foreach (var job in outDatedJobs)
                {
                    jobs.Remove(job.Key);
                }

                Log.Debug("A total of {0} entries have been removed from the RecentlyProcessedJobs cache. Items remaining: {1}", outDatedJobs.Count, jobs.Count);
            }
        }

        public bool IsRecentlyProcessed(string jobId)
        {
            lock (jobs)
            {
                // An unknown id yields DateTime.MinValue, which gives a huge elapsed time and so
                // false. For example, an id added at 10:00 and checked at 10:04:59 gives 4.98
                // minutes and true; checked at 10:05 it gives 5 and false.
                var lastRun = jobs.GetValueOrDefault(jobId, DateTime.MinValue);

                var now = DateTime.Now;
                var time = now.Subtract(lastRun);
                return time.TotalMinutes < 5;
            }
        }

        public void RemoveJob(string jobId)
        {
            lock (jobs)
            {
                jobs.Remove(jobId);
            }
        }
    }
}
