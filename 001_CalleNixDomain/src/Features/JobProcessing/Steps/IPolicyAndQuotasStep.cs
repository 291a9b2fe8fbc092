using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

/// <summary>
/// The step taht manages our policies and quotas.
/// </summary>
public interface IPolicyAndQuotasStep
{
    /// <summary>
    /// Applies policy and quota rules to the given job and returns no result.
    /// </summary>
    Task ExecuteStep(PrintJob job, CancellationToken cToken);
}
