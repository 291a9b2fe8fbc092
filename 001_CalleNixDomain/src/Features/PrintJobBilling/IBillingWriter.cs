using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PrintJobBilling;

/// <summary>
/// Writes a single billing.
/// </summary>
public interface IBillingWriter
{
    /// <summary>
    /// Write a single billing to disk.
    /// </summary>
    void WriteBilling(PrintJob billing);
}
