using CalleNix.Domain.Models;

namespace CalleNix.Domain.ExternalServices.Host;

/// <summary>
/// Provides methods to interact with the Host's printer database.
/// </summary>
public interface IHostPrinterDatabase
{
    /// <summary>
    /// Registers the printer with the host.
    /// </summary>
    Task AddPrinterToHostDatabase(PrinterInfo printer, CancellationToken cToken);
}
