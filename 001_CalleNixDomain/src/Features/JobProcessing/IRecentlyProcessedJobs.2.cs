/*
 * Declares a set of job id strings with add, membership test, remove and cleanup.
 */
namespace CalleNix.Domain.Features.JobProcessing;

public interface IRecentlyProcessedJobs
{
    void AddJob(string jobId);

    bool IsRecentlyProcessed(string jobId);

    void RemoveJob(string jobId);

    void DoCleanup();
}
