using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PrintJobCache;

public interface IJobExecutionTracker
{
    /// <summary>
    /// Removes entries older than the given age.
    /// </summary>
    void ClearOlderThan(TimeSpan timeSpan);
    void Remove(PrintJob job);

    /// <summary>
    /// Returns false if a job with the same id is already
    /// registred.
    /// </summary>
    /// <param name="job"></param>
    /// <returns></returns>
    bool TryRegister(PrintJob job);
}
