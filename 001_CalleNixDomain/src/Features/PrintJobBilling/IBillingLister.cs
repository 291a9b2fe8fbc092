using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PrintJobBilling;

/// <summary>
/// Lists the available billing file list.
/// </summary>
public interface IBillingLister
{
    /// <summary>
    /// Get all .bil billing files to send to host.
    /// </summary>
    List<PrintJob> GetBillings(string billingFolder);

    /// <summary>
    /// Reads a PrintJob bill from a .bil file.
    /// </summary>
    /// <param name="fileName">Path to the .bil file.</param>
    /// <returns>Deserialized PrintJob object.</returns>
    PrintJob ReadBillingFromFile(string fileName);
}
