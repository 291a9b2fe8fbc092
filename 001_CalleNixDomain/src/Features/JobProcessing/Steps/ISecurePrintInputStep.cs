using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

/// <summary>
/// When input is required we need to dispatch the job to save in a temporary directory.
/// We do what is needed to release it when autenticated in the future.
/// </summary>
public interface ISecurePrintInputStep
{
    /// <summary>
    /// Execute steps to save block the job and save it to release on future user login event.
    /// </summary>
    /// <param name="job"></param>
    /// <param name="cToken"></param>
    /// <returns>True if we should add a spool block, false otherwise.</returns>
    Task<bool> ExecuteStep(PrintJob job, CancellationToken cToken);
}
