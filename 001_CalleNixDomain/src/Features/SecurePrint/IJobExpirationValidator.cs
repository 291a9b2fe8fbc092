using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.SecurePrint;

/// <summary>
/// Determines if a given job has already expired.
/// </summary>
public interface IJobExpirationValidator
{
    /// <summary>
    /// Determines if a given job has already expired.
    /// </summary>
    bool IsExpired(PrintJob job);
}
