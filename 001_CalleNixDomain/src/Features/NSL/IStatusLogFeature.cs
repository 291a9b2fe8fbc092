using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.NSL;

/// <summary>
/// Manages the NSL feature.
/// </summary>
public interface IStatusLogFeature
{
    /// <summary>
    /// Execute routines to send NSL.
    /// </summary>
    Task ExecuteFeature(Dictionary<string, PrinterInfo> printers, CancellationToken cToken);
}
