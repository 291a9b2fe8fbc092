using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings;

/// <summary>
/// AddJob ignores a job that is already listed, so BlacklistCount counts distinct jobs until
/// DoCleanup removes old entries.
/// </summary>
public interface IDuplicateJobsManager
{
    /// <summary>
    /// Add the job in the processing blacklist if it does not yet exist.
    /// Blacklist is used to prevent double (or more) accidental processing of the job.
    /// </summary>
    void AddJob(PrintJob job);

    /// <summary>
    /// Returns true if the job is duplicated.
    /// </summary>
    bool IsDuplicate(PrintJob job);

    /// <summary>
    /// Time interval-based blacklist cleaning.
    /// </summary>
    void DoCleanup();

    /// <summary>
    /// Current job blacklist count.
    /// </summary>
    /// <returns></returns>
    int BlacklistCount();
}
