using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

/// <summary>
/// User alert pop up.
/// </summary>
public interface IAlertPopUp
{
    /// <summary>
    /// Show an allow/cancel alert to the user.
    /// </summary>
    /// <param name="job">Exhange information.</param>
    /// <param name="includeConversion">Indicates if conversion should be done.</param>
    /// <param name="forceMono">When true forces an interactive mono conversion.</param>
    /// <param name="forceDuplex">When true forces an interactive duplex conversion.</param>
    /// <param name="cToken">Cancellation token</param>
    Task<PopUpResult> Show(PrintJob job, bool includeConversion, bool forceMono,
        bool forceDuplex, CancellationToken cToken);

    /// <summary>
    /// Show an informative block alert when user has recevied a block policy.
    /// </summary>
    /// <param name="job">Exchange information.</param>
    /// <param name="cToken">Cancellation token</param>
    Task ShowBlockAlert(PrintJob job, CancellationToken cToken);

    /// <summary>
    /// Determines whether we need to show an alert popup based on job policies
    /// and current print job settings.
    /// </summary>
    /// <returns></returns>
    bool ValidateNeed(PrintJob job);
}
