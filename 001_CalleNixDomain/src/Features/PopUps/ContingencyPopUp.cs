/*
 * Asks the job's popup user to pick a fallback printer when printing failed, and hands back that
 * choice. The error text becomes the popup title, and the popup gets the printers that may be
 * chosen. The answer is checked against that same list before it is returned. A missing popup
 * client or an empty or unlisted answer ends in an exception, because this choice cannot be
 * skipped.
 */
namespace CalleNix.Domain.Features.PopUps
{
    using CalleNix.Domain.Commons.Exceptions;
    using CalleNix.Domain.Models;

    public class ContingencyPopUp : IContingencyPopUp
    {
        public async Task<PrinterContingencyInfo> Show(PrintJob job, string errorMsg, List<PrinterContingencyInfo> printers, CancellationToken cToken)
        {
            if (job.PopupUser == null)
            {
                throw new UserActionException("The contingency PopUp is not optional and there is no PopUp client for this user");
            }
            ContingencyPopUpInput input = new()
            {
                PopUpExpiration = (int)job.Settings.PopUpExpiration.TotalSeconds,
                PrinterName = job.PrinterName,
                JobTitle = job.JobTitle,
                Printers = printers,
                Title = errorMsg
            };
            PopUpResult popUpResult = await job.PopupUser!.CallPopUp(input, job.Settings.PopUpExpiration, false, cToken);
            if (string.IsNullOrWhiteSpace(popUpResult.ContingencyName))
            {
                throw new JobProcessException("The printer Selected by the user in the contingency PopUp has a empty name");
            }
            // The match ignores case, so an answer of "hp-01" is accepted when "HP-01" was
            // offered.
            if (!printers.Exists(p => p.Name.Equals(popUpResult.ContingencyName, StringComparison.InvariantCultureIgnoreCase)))
            {
                throw new JobProcessException("The printer Selected by the user in the contingency PopUp is not allowed");
            }
            // Name and address come from the popup's reply, not from the matched list entry, so
            // the name keeps the casing the user sent.
            return new PrinterContingencyInfo()
            {
                Name = popUpResult.ContingencyName,
                Address = popUpResult.ContingencyAddress
            };
        }
    }
}
