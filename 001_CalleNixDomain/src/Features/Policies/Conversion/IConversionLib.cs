using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Policies.Conversion;

/// <summary>
/// Conversion functionality lib.
/// </summary>
public interface IConversionLib
{
    /// <summary>
    /// Starts the conversion process.
    /// </summary>
    /// <param name="job">The printing job.</param>
    /// <param name="convertToMono">The convert to mono indicator.</param>
    /// <param name="convertToDuplex">The convert to duplex indicator.</param>
    bool ProcessConversion(PrintJob job, bool convertToMono, bool convertToDuplex);
}
