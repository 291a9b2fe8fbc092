/*
 * Declares an async adjustment that returns a PrintJob and is told whether mono and duplex were
 * applied.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Policies.Conversion;

public interface IConvertedJobAdjuster
{
    Task<PrintJob> AdjustJob(PrintJob job, bool convertedToMono, bool convertedToDuplex, CancellationToken cToken);
}
