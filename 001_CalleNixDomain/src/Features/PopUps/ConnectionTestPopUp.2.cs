/*
 * Asks the user's client to run a connection test against the printer's network address. It throws
 * UserActionException when there is no popup client or the printer has no network port. It uses a
 * fixed expiration of 99999 seconds instead of the job's setting. The reply is discarded, but
 * CallPopUp still throws when the reply is not Ok or Retain.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings.Printer.Communication;
using System.Text.Json;

namespace CalleNix.Domain.Features.PopUps;

public class ConnectionTestPopUp : IConnectionTestPopUp
{
    public async Task Show(PrintJob job, CancellationToken cToken)
    {
        if (job.PopupUser == null)
            throw new UserActionException("The connection test PopUp is not optional and there is no PopUp client for this user");

        if (!job.PrinterInfo.HasNetworkPort)
            throw new UserActionException("Printer does not have a network port");

        var popUpInput = new ConnectionTestPopUpInput
        {
            PrinterIpAddress = job.PrinterInfo.NetworkAddress,
            PopUpExpiration = 99999,
        };

        await job.PopupUser.CallPopUp(popUpInput, TimeSpan.FromSeconds(99999), false, cToken);
    }
}
