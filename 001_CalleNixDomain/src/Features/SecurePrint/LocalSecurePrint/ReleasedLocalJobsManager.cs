/*
 * Holds jobs released from local retention in a thread-safe map keyed by the id given at release,
 * so a later step can pop a job back by that id and merge it with another job. Each entry is
 * stamped with the clock when added, and DoCleanup drops entries that are thirty minutes old or
 * older.
 */
using System.Collections.Concurrent;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Models;
using System.Diagnostics;
using Serilog;

namespace CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;

public class ReleasedLocalJobsManager : IReleasedLocalJobsManager
{
    private readonly IClock clock;

    private readonly ConcurrentDictionary<string, PrintJob> jobs =
        new ConcurrentDictionary<string, PrintJob>();

    public ReleasedLocalJobsManager(IClock clock)
    {
        this.clock = clock;
    }

    public bool AddReleasedJob(string jobId, PrintJob job)
    {
        // TryAdd fails on a duplicate id; the existing entry stays, no release time is stamped and
        // false lets the caller retry with another id.
        if (!this.jobs.TryAdd(jobId, job))
        {
            Log.Debug("Collision while adding job. Id={JobId} already exists. Job was not inserted.", jobId);
            return false;
        }

        job.SecurePrint.TimeAtReleased = this.clock.Now;

        return true;
    }

    public bool PopReleasedJob(string jobId, out PrintJob job)
    {
        if (!this.jobs.TryRemove(jobId, out job))
        {
            Log.Debug("Released local job not found in cache. JobId={JobId}", jobId);
            return false;
        }

        Log.Debug("Released local job popped successfully. JobId={JobId}", jobId);
        // A null stored entry is removed like any other but reported as false.
        return job != null;
    }

    public void LoadReleasedJobInfo(PrintJob dest, PrintJob redirectedJob)
    {
        // These four values are set on the redirected job from dest before the property copy
        // between the two jobs.
        redirectedJob.CupsPdfPath = dest.CupsPdfPath;
        redirectedJob.PrinterInfo = dest.PrinterInfo;
        redirectedJob.JobId = dest.JobId;
        redirectedJob.PrinterName = dest.PrinterName;

        ObjectCopier.CopyProperties(redirectedJob, dest);
    }

    public void DoCleanup()
    {
        TimeSpan timeout = TimeSpan.FromMinutes(30);

        var now = this.clock.Now;
        Log.Debug("There is a total of {0} entities in the Released Local Job cache", this.jobs.Count);
        int count = 0;
        // ToArray snapshots the entries, so removing them inside the loop is allowed.
        foreach (var pair in this.jobs.ToArray())
        {
            var value = pair.Value;

            // For example, an entry added at 10:00 is removed by any cleanup at 10:30 or later;
            // null entries are removed too.
            if (value == null || (now - value.SecurePrint.TimeAtReleased) >= timeout)
            {
                this.jobs.TryRemove(pair.Key, out _);
                count++;
            }
        }

        Log.Debug("A total of {0} entries have been removed from the Released Local Job cache. Items remaining: {1}",
            count, this.jobs.Count);
    }
}
