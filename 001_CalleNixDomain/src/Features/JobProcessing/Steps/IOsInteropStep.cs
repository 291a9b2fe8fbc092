using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

/// <summary>
/// What to do with the job on the OS side of things.
/// If it should be released or cancelled.
///
/// Centralizes all decisions of what to do with the job.
///
/// Result will be true if redirection is required after executed, if it is false, it can stop job as usual.
/// </summary>
public interface IOsInteropStep
{
    /// <summary>
    /// Execute possible job os actions.
    /// </summary>
    bool ExecuteStep(PrintJob job, CancellationToken cToken);
}
