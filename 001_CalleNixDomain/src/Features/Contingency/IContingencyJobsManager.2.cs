/*
 * Declares a store of jobs keyed by job id: add, pop through an out parameter, copy info from one
 * job to another, and cleanup.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Contingency;

public interface IContingencyJobsManager
{
    bool PopRedirectedJob(string jobId, out PrintJob job);
    void AddRedirectJob(string jobId, PrintJob job);
    void LoadRedirectedJobInfo(PrintJob dest, PrintJob redirectedJob);
    void DoCleanup();
}
