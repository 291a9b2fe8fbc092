/*
 * Holds redirected print jobs in memory keyed by job id until a lookup removes them, and merges a
 * redirected job's data with a destination job. Adding and popping lock on the dictionary itself.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Contingency;

public class ContingencyJobsManager : IContingencyJobsManager
{
    private readonly Dictionary<string, PrintJob> jobs = new();

    public void AddRedirectJob(string jobId, PrintJob job)
    {
        lock (jobs)
        {
            // Adding the same id again replaces the earlier job.
            jobs[jobId] = job;
        }
    }

    public bool PopRedirectedJob(string jobId, out PrintJob? job)
    {
        lock (jobs)
        {
            bool hasJob = jobs.TryGetValue(jobId, out job);

            if (hasJob)
            {
                jobs.Remove(jobId);
            }

            // A stored null entry is still removed, but the method reports false.
            return hasJob && job != null;
        }
    }


    public void LoadRedirectedJobInfo(PrintJob dest, PrintJob redirectedJob)
    {              
        // The destination's printer info, job id and printer name are set on the redirected job
        // before both objects go to ObjectCopier.CopyProperties, so the two agree on these three
        // values.
        redirectedJob.PrinterInfo = dest.PrinterInfo;
        redirectedJob.JobId = dest.JobId;
        redirectedJob.PrinterName = dest.PrinterName;            
        ObjectCopier.CopyProperties(redirectedJob, dest);                   
    }
}
