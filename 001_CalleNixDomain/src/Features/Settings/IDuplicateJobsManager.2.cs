/*
 * Declares job tracking with add, a duplicate check, cleanup and a blacklist count.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Settings;

public interface IDuplicateJobsManager
{
    void AddJob(PrintJob job);
    bool IsDuplicate(PrintJob job);
    void DoCleanup();
    int BlacklistCount();
}
