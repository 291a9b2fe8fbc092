/*
 * Holds print jobs by id for the virtual-queue flow in a lock-guarded dictionary. AddJob stamps
 * and stores a job, PopJob takes it out once, and DoCleanup drops entries that were never popped
 * within 40 minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.VirtualQueues
{
    public class VirtualQueuesJobManager : IVirtualQueuesJobManager
    {
        private readonly Dictionary<string, PrintJob> jobs = new();

        public void AddJob(string jobId, PrintJob job)
        {
            lock (jobs)
            {
                // DoCleanup measures age from this stamp. Adding an id that is already present
                // replaces the job and restarts its 40 minutes.
                job.TimeAtCreation = DateTime.UtcNow;
                jobs[jobId] = job;
            }
        }

        public bool PopJob(string jobId, out PrintJob job)
        {
            lock (jobs)
            {
                // The key is removed even when its stored job is null, but that case returns
                // false.
                bool result = jobs.TryGetValue(jobId, out job);
                if (result)
                {
                    jobs.Remove(jobId);
                }

                return result && job != null;
            }
        }

        public void LoadJobInfo(PrintJob dest, PrintJob sourceJob)
        {
            // These three values are set on sourceJob from dest first, so both objects agree on
            // them when ObjectCopier.CopyProperties runs.
            sourceJob.PrinterInfo = dest.PrinterInfo;
            sourceJob.JobId = dest.JobId;
            sourceJob.PrinterName = dest.PrinterName;

            ObjectCopier.CopyProperties(sourceJob, dest);
        }

        public void DoCleanup()
        {
            lock (jobs)
            {
                Log.Debug("There is a total of {0} entities in the Virtual Queues Job cache", jobs.Count);
                // ToList takes a snapshot, so the dictionary can be changed in the loop below.
                // Entries holding null are never expired here.
                var jobsToRemove = jobs
                .Where(j => j.Value != null && ((DateTime.UtcNow.Subtract(j.Value.TimeAtCreation)).TotalMinutes >= 40))
                .ToList();


                if (jobsToRemove != null)
                {
                    foreach (var job in jobsToRemove)
                    {
                        jobs.Remove(job.Key);
                    }

                    Log.Debug("A total of {0} entries have been removed from the Virtual Queues Job cache. Items remaining: {1}", jobsToRemove.Count, jobs.Count);
                }
            }
        }
    }
}
