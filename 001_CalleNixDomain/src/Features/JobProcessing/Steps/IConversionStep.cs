using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

/// <summary>
/// Main conversions flow.
/// </summary>
public interface IConversionStep
{
    /// <summary>
    /// Everything conversion related. Lib and pop-up.
    /// </summary>
    Task ExecuteStep(PrintJob job, CancellationToken cToken);
}
