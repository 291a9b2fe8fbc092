using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.SessionMemory;

/// <summary>
/// Determines if, for a given job and configurations, we should use the session memory logic.
/// </summary>
public interface ISessionMemoryManager
{
    /// <summary>
    /// Returns true when we should use the session memory routine for the given job.
    /// </summary>
    bool IsEnabledFor(PrintJob job);
}
