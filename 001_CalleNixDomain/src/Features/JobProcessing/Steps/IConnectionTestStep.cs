using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

/// <summary>
/// Manages the connection test of the print job processing.
/// </summary>
public interface IConnectionTestStep
{
    /// <summary>
    /// Execute connection tests for the job being processed.
    /// </summary>
    Task ExecuteStep(PrintJob job, CancellationToken cToken);
}
