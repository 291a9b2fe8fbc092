using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

/// <summary>
/// Asks what we should do about a local secure print job.
/// </summary>
public interface ILocalSecurePrintPopUp
{
    /// <summary>
    /// Show two options to user.
    /// </summary>
    /// <param name="job">Job cotnext.</param>
    /// <param name="cToken">Cancellation token.</param>
    /// <returns></returns>
    Task<UserAction> Show(PrintJob job, CancellationToken cToken);
}
