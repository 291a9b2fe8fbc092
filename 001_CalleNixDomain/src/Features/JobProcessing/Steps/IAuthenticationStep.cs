using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.JobProcessing.Steps;

/// <summary>
/// Will run our user autentication when authentication mode is interactive.
/// </summary>
public interface IAuthenticationStep
{
    /// <summary>
    /// Execute interactive auth when in use.
    /// </summary>
    /// <param name="job">Job to auth.</param>
    /// <param name="cToken">Cancellation token</param>
    Task ExecuteStep(PrintJob job, CancellationToken cToken);
}
