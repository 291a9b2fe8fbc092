using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.NPL;

/// <summary>
/// Given billings produces NPLs.
/// </summary>
public interface IPrintLogFactory
{
    /// <summary>
    /// Create NPL given all billings on file.
    /// </summary>
    /// <param name="dailyNpl">When true the NPL is being sent due to a daily execution.</param>
    PrintLogRoot Create(bool dailyNpl);
}
