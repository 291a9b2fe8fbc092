using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

/// <summary>
/// User chargeback pop up.
/// </summary>
public interface IChargebackPopUp
{
    /// <summary>
    /// Shows chargeback selection pop up.
    /// </summary>
    /// <param name="job">Job being processed.</param>
    /// <param name="cToken">Cancellation token</param>
    Task<PopUpResult> Show(PrintJob job, CancellationToken cToken);
}
