/*
 * Shows a mandatory connection-test popup that gives the client the printer's IP address. It
 * throws UserActionException when there is no popup client or no TCP/IP port.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.PopUps;

public class ConnectionTestPopUp : IConnectionTestPopUp
{
    public async Task Show(PrintJob job, CancellationToken cToken)
    {
        if (job.PopupUser == null)
        {
            throw new UserActionException("The connection test PopUp is not optional and there is no PopUp client for this user");
        }

        if (job.PrinterInfo.TcpIpPort == null)
        {
            throw new UserActionException("PrinterInfo.TcpIpPort must not be null");
        }

        // The input carries a fixed 99999-second expiration, while the call itself uses the job's
        // configured popup timeout.
        ConnectionTestPopUpInput popUpInput = new()
        {
            PrinterIpAddress = job.PrinterInfo.TcpIpPort.Ip,
            PopUpExpiration = 99999
        };

        await job.PopupUser.CallPopUp(popUpInput, job.Settings.PopUpExpiration, optional: false, cToken);
    }
}
