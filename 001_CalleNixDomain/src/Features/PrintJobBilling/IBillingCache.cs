using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PrintJobBilling;

/// <summary>
/// A cache to show billing logs.
/// </summary>
public interface IBillingCache
{
    /// <summary>
    /// Save the billing in the cache.
    /// </summary>
    void Save(PrintJob billing);

    /// <summary>
    /// Read the billing cache for job.
    /// </summary>
    PrintJob GetCache(string jobId);

    /// <summary>
    /// Remove the item from the cache.
    /// </summary>
    void Remove(string jobId);

    /// <summary>
    /// Remote items after timeout expires.
    /// </summary>
    void DoCleanup();
}
