/*
 * Stores redirected jobs by job id, returns them through a Try-style pop, and copies a redirected
 * job's data onto a destination job. JobContextBuilder uses the pop and copy.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Contingency
{
    public interface IContingencyJobsManager
    {
        bool PopRedirectedJob(string jobId, out PrintJob job);
        void AddRedirectJob(string jobId, PrintJob job);
        void LoadRedirectedJobInfo(PrintJob dest, PrintJob redirectedJob);
    }
}
