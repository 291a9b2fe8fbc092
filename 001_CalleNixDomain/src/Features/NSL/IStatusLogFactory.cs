using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.NSL;

/// <summary>
/// Given billings produces NSLs.
/// </summary>
public interface IStatusLogFactory
{
    /// <summary>
    /// Create NSL given all printers provided.
    /// </summary>
    StatusLogRoot Create(Dictionary<string, PrinterInfo> printers);
}
