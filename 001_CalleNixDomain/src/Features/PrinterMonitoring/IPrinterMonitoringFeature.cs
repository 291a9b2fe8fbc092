using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PrinterMonitoring;

/// <summary>
/// Manages all printer monitoring feature (data collecting) routines.
/// This data is used for Status log, Print log and database.
/// </summary>
public interface IPrinterMonitoringFeature
{
    /// <summary>
    /// Execute printer data collection.
    /// </summary>
    Task ExecuteFeature(bool forceLoadNetworkPrinter, CancellationToken cToken);
}
