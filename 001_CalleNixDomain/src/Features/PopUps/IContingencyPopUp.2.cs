/*
 * Declares an async choice among the contingency printers passed in, given a job and an error
 * message.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

public interface IContingencyPopUp
{
    Task<PrinterContingencyInfo> Show(PrintJob job, string errorMsg, List<PrinterContingencyInfo> printers, CancellationToken cToken);
}
