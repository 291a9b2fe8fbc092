using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

/// <summary>
/// Secure print output step - a.k.a. the second pass execution.
/// </summary>
public interface ISecurePrintOutputStep
{
    /// <summary>
    /// Execute steps to save block the job and save it to release on future user login event.
    /// </summary>
    /// <param name="job"></param>
    /// <param name="cToken"></param>
    /// <returns>True if we should add a spool block, false otherwise.</returns>
    Task<bool> ExecuteStep(PrintJob job, CancellationToken cToken);
}
