using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

/// <summary>
/// Contingency selection pop up.
/// </summary>
public interface IContingencyPopUp
{
    /// <summary>
    /// Shows a contingency error.
    /// </summary>
    /// <param name="job">Job with the session context.</param>
    /// <param name="errorMsg">Error to be displayed.</param>
    /// <param name="printers">Contingency choice printer list.</param>
    /// <param name="cToken">Cancellation token</param>
    Task<PrinterContingencyInfo> Show(PrintJob job, string errorMsg,
        List<PrinterContingencyInfo> printers, CancellationToken cToken);
}
