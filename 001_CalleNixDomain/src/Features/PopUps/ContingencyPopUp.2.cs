/*
 * Lets the user choose a fallback printer from the supplied list and returns the chosen name and
 * address. errorMsg is shown as the popup title. The popup is mandatory, so a missing client
 * throws UserActionException, and no session cache is used.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;
using System.Text.Json;

namespace CalleNix.Domain.Features.PopUps;

public class ContingencyPopUp : IContingencyPopUp
{
    public async Task<PrinterContingencyInfo> Show(PrintJob job, string errorMsg, List<PrinterContingencyInfo> printers, CancellationToken cToken)
    {
        if (job.PopupUser == null)
            throw new UserActionException("The contingency PopUp is not optional and there is no PopUp client for this user");

        var input = new ContingencyPopUpInput
        {
            PopUpExpiration = (int)job.Settings.PopUpExpiration.TotalSeconds,
            PrinterName = job.PrinterName,
            JobTitle = job.JobTitle,
            Printers = printers,
            Title = errorMsg,
        };

        var popUpResult = await job.PopupUser.CallPopUp(input, job.Settings.PopUpExpiration, false, cToken);

        // Both checks reject the reply with JobProcessException: an empty name, or a name that no
        // entry in printers matches under an invariant case-insensitive comparison.
        if (string.IsNullOrWhiteSpace(popUpResult.ContingencyName))
            throw new JobProcessException("The printer Selected by the user in the contingency PopUp has a empty name");

        if (!printers.Exists(p => p.Name.Equals(popUpResult.ContingencyName, StringComparison.InvariantCultureIgnoreCase)))
            throw new JobProcessException("The printer Selected by the user in the contingency PopUp is not allowed");

        // The address comes from the reply, not from the matched list entry.
        return new PrinterContingencyInfo { Name = popUpResult.ContingencyName, Address = popUpResult.ContingencyAddress };
    }
}
