/*
 * Declares a string-keyed holder of virtual queue jobs with add, pop through an out result, a
 * job-to-job info load, and cleanup.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.VirtualQueues;

public interface IVirtualQueuesJobManager
{
    void AddJob(string jobId, PrintJob job);
    bool PopJob(string jobId, out PrintJob job);
    void LoadJobInfo(PrintJob dest, PrintJob sourceJob);
    void DoCleanup();
}
