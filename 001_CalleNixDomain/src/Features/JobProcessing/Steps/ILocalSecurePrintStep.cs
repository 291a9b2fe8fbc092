using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

/// <summary>
/// Marks jobs as local secure print so the pipeline can route them differently.
/// </summary>
public interface ILocalSecurePrintStep
{
    /// <summary>
    /// Returns true when the job is identified as a local secure print job.
    /// </summary>
    Task<bool> ExecuteStep(PrintJob job, CancellationToken cToken);
}
