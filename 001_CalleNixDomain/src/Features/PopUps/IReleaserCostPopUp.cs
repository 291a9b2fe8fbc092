using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

/// <summary>
/// Displays a releaser cost popup.
/// </summary>
public interface IReleaserCostPopUp
{
    /// <summary>
    /// Shows cost to the user after releasing the job.
    /// </summary>
    /// <param name="job">Job and cost information.</param>
    /// <param name="costInfo">Cost information for the released job.</param>
    /// <param name="cToken">Cancellation token.</param>
    Task Show(PrintJob job, HostJobCostInfo costInfo, CancellationToken cToken);
}
