/*
 * Keeps an in-memory cache of print jobs keyed by job id, with every access to it taken under a
 * lock on the dictionary. Each job is stamped with its UTC time when added, is taken out once by
 * PopRedirectedJob, and DoCleanup drops entries two minutes old or older.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Domain.Features.Contingency;

public class ContingencyJobsManager : IContingencyJobsManager
{
    private readonly Dictionary<string, PrintJob> jobs = new();

    public void AddRedirectJob(string jobId, PrintJob job)
    {
        lock (jobs)
        {
            job.TimeAtCreation = DateTime.UtcNow;
            // An existing id is overwritten, and the creation time is restamped.
            jobs[jobId] = job;
        }
    }

    public bool PopRedirectedJob(string jobId, out PrintJob? job)
    {
        lock (jobs)
        {
            var value = jobs.TryGetValue(jobId, out job);
            if (value) jobs.Remove(jobId);
            // Returns false for a stored null job, even though that entry is still removed.
            return value && job != null;
        }
    }

    public void LoadRedirectedJobInfo(PrintJob dest, PrintJob redirectedJob)
    {
        redirectedJob.PrinterInfo = dest.PrinterInfo; 
        redirectedJob.JobId = dest.JobId;
        redirectedJob.PrinterName = dest.PrinterName;
        ObjectCopier.CopyProperties(redirectedJob, dest);
    }

    public void DoCleanup()
    {
        lock (jobs)
        {
            Log.Debug("There is a total of {0} entities in the Contingency Job cache", jobs.Count);
            // ToList copies the matches first, because the dictionary cannot be changed while it
            // is being enumerated.
            var removeList = jobs.Where(j => j.Value != null && DateTime.UtcNow.Subtract(j.Value.TimeAtCreation).TotalMinutes >= 2).ToList();
            foreach (var item in removeList)
            {
                jobs.Remove(item.Key);
            }

            Log.Debug("A total of {0} entries have been removed from the Contingency Job cache. Items remaining: {1}", removeList.Count, jobs.Count);
        }
    }
}
