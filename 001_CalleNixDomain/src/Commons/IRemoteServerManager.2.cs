/*
 * Finds remote servers for a list of printer devices and looks one up by address and serial
 * number. It also connects the local pop-up to a remote server, or, with a token, to a remote
 * public server.
 */
namespace CalleNix.Domain.Commons;

using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Entities.LocalSettings;
using System.Threading;

public interface IRemoteServerManager
{
    public void FindRemoteServers(List<PrinterDeviceEntity> printerList, CancellationToken cToken);

    public bool TryGetRemoteServer(string networkAddress, string serialNumber, out RemoteServer remoteServer, CancellationToken cToken);

    void ConnectLocalPopUpToRemoteServer(string serverAddress, CancellationToken cToken);

    void ConnectLocalPopUpToRemotePublicServer(string serverAddress, string token, CancellationToken cToken);
}
