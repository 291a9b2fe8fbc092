/*
 * Finds remote servers for a printer list, looks one up for a printer in Try form, and connects
 * the local pop-up to a server address. JobContextBuilder uses the last two.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons
{
    public interface IRemoteServerManager
    {
        void FindRemoteServers(Dictionary<string, PrinterInfo> printerList, CancellationToken cToken);
        bool TryGetRemoteServer(PrinterInfo printer, out RemoteServer remoteServer, CancellationToken cToken);
        void ConnectLocalPopUpToRemoteServer(string serverAddress, CancellationToken cToken);
    }
}
