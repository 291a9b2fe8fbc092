/*
 * Finds out whether network printers are reached through a remote print server and caches the
 * answer per printer IP. FindRemoteServers starts probes without awaiting them, and
 * TryGetRemoteServer only reads the cache, so a lookup made before a probe finishes reports false.
 * A probe that fails stores null, which also reads as false. ConnectLocalPopUpToRemoteServer sends
 * a server address to every local popup client over SignalR.
 */
using Microsoft.AspNetCore.SignalR;
using CalleNix.Domain.ExternalServices.Agent;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Domain.Commons
{
    public class RemoteServerManager : IRemoteServerManager
    {
        private readonly IAgentHttpClient agentHttpClient;
        private readonly IPopUpClients popUpClients;
        /// <summary>
        /// Keyed by printer IP. A null value means the probe threw. Every access takes a lock
        /// because probes finish on other threads.
        /// </summary>
        private readonly Dictionary<string, RemoteServer?> remoteServers = [];

        public RemoteServerManager(IAgentHttpClient agentHttpClient, IPopUpClients popUpClients)
        {
            this.agentHttpClient = agentHttpClient;
            this.popUpClients = popUpClients;
        }

        public void FindRemoteServers(Dictionary<string, PrinterInfo> printerList, CancellationToken cToken)
        {
            foreach (PrinterInfo printer in printerList.Values)
            {
                if (printer.TcpIpPort != null && string.IsNullOrWhiteSpace(printer.SerialNumber))
                {
                    // Only printers with a TCP/IP port and no serial number are probed. The
                    // discarded task cannot fault, because SearchServer catches every exception.
                    _ = SearchServer(printer, cToken);
                }
            }
        }

        private async Task<RemoteServer?> SearchServer(PrinterInfo printer, CancellationToken cToken)
        {
            try
            {
                RemoteServer remoteServer = await agentHttpClient.IsPrintServer(printer.TcpIpPort!.Ip, cToken);
                lock (remoteServers) { remoteServers[printer.TcpIpPort.Ip] = remoteServer; }
                Log.Information("{0} is a shared printer pointing to a remote {1} server located in {2}", printer.PrinterName, remoteServer.PlatformName, remoteServer.Address);
                return remoteServer;
            }
            catch { lock (remoteServers) { remoteServers[printer.TcpIpPort!.Ip] = null; } }
            Log.Information("{0} Is a direct printer", printer.PrinterName);
            return null;
        }

        public bool TryGetRemoteServer(PrinterInfo printer, out RemoteServer? remoteServer, CancellationToken cToken)
        {
            // Uses the same filter as FindRemoteServers, plus a blank-IP check. A printer with a
            // serial number never has a remote server.
            if (string.IsNullOrWhiteSpace(printer.TcpIpPort?.Ip) || !string.IsNullOrWhiteSpace(printer.SerialNumber))
            {
                remoteServer = null;
                return false;
            }
            lock (remoteServers)
            {
                if (remoteServers.TryGetValue(printer.TcpIpPort.Ip, out RemoteServer? value))
                {
                    remoteServer = value;
                    return value != null;
                }
            }
            remoteServer = null;
            return false;
        }

        public void ConnectLocalPopUpToRemoteServer(string serverAddress, CancellationToken cToken)
        {
            // The sends are not awaited, so a failure for one client is not observed here.
            foreach (PopUpUser user in popUpClients.GetLocalUsers())
                _ = user.Client.SendAsync("PrintServer", serverAddress, cToken);
        }
    }
}
