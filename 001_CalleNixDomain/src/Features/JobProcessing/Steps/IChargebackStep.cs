using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

/// <summary>
/// Executes a chargeback routine.
/// </summary>
public interface IChargebackStep
{
    /// <summary>
    /// Handles the chargeback pop up.
    /// </summary>
    /// <param name="job"></param>
    /// <param name="cToken"></param>
    Task ExecuteStep(PrintJob job, CancellationToken cToken);
}
