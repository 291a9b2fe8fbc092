using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

/// <summary>
/// Things to do after user has authenticated.
/// </summary>
public interface IPostAuthStep
{
    /// <summary>
    /// Runs only after the authentication step has identified the user.
    /// </summary>
    Task ExecuteStep(PrintJob job, CancellationToken cToken);
}
