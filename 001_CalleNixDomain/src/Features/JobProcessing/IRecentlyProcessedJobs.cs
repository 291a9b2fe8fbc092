/*
 * Tracks job ids as recently processed, with add, lookup, removal and cleanup.
 */
namespace CalleNix.Domain.Features.JobProcessing;
public interface IRecentlyProcessedJobs
{
    void AddJob(string jobId);
    bool IsRecentlyProcessed(string jobId);
    void RemoveJob(string jobId);
    void DoCleanup();
}
