using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Policies.Conversion;

/// <summary>
/// Adjusts the converted job to respect what we've changed with the conversion.
/// </summary>
public interface IConvertedJobAdjuster
{
    /// <summary>
    /// Adjust job to conversion features - updates job values on disk.
    /// </summary>
    /// <param name="job">Nows the job that has been converted.</param>
    /// <param name="convertedToMono">Indciates if it was converted to mono.</param>
    /// <param name="convertedToDuplex">Indicates if it was converted to duplex.</param>
    /// <param name="cToken">Cancellation token.</param>
    Task<PrintJob> AdjustJob(PrintJob job, bool convertedToMono, bool convertedToDuplex, CancellationToken cToken);
}
