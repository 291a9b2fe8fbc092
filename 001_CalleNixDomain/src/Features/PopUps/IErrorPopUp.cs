using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

/// <summary>
/// User error alert pop up.
/// </summary>
public interface IErrorPopUp
{
    /// <summary>
    /// Show error informative popup to the user.
    /// </summary>
    /// <param name="job">Job being processed.</param>
    /// <param name="ex">Exception that happened.</param>
    /// <param name="cToken">Cancellation token</param>
    Task Show(PrintJob job, Exception ex, CancellationToken cToken);
}
