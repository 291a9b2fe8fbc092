using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.SecurePrint;

/// <summary>
/// Writes the NCI file for a job; it runs synchronously but accepts cancellation.
/// </summary>
public interface INciWriter
{
    /// <summary>
    /// Executes save NCI file routine.
    /// </summary>
    void WriteNci(PrintJob job, CancellationToken cToken);
}
