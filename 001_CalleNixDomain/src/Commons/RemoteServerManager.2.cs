/*
 * Caches, per network address, whether a printer points at a remote print server, and passes
 * server addresses to the locally connected pop-up clients. FindRemoteServers starts probes in
 * parallel, SearchServer stores each result, and TryGetRemoteServer only reads that cache. All
 * access to the dictionary locks on the dictionary itself.
 */
using Microsoft.AspNetCore.SignalR;
using CalleNix.Domain.ExternalServices.Agent;
using CalleNix.Domain.Features.PopUps.Hubs;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Entities.LocalSettings;
using Serilog;

namespace CalleNix.Domain.Commons;

public interface IRemoteServerManager
{
    void FindRemoteServers(List<PrinterDeviceEntity> printerList, CancellationToken cToken);
    bool TryGetRemoteServer(string networkAddress, string serialNumber, out RemoteServer remoteServer, CancellationToken cToken);
    void ConnectLocalPopUpToRemoteServer(string serverAddress, CancellationToken cToken);
    void ConnectLocalPopUpToRemotePublicServer(string serverAddress, string token, CancellationToken cToken);
}

public class RemoteServerManager : IRemoteServerManager
{
    private readonly IAgentHttpClient agentHttpClient;
    private readonly IPopUpClients popUpClients;

    /// <summary>
    /// The key is the printer's network address; a null value marks an address that was probed and
    /// has no remote server, so it is not probed again.
    /// </summary>
    private readonly Dictionary<string, RemoteServer> remoteServers = new();

    public RemoteServerManager(IAgentHttpClient agentHttpClient, IPopUpClients popUpClients)
    {
        this.agentHttpClient = agentHttpClient;
        this.popUpClients = popUpClients;
    }

    public void FindRemoteServers(List<PrinterDeviceEntity> printerList, CancellationToken cToken)
    {
        // The ForEachAsync task is not awaited, so this returns at once and cache entries appear
        // as each probe completes.
        Parallel.ForEachAsync(printerList, async (printer, c) =>
        {
            // Virtual printers don't have serial numbers nor networkAddress
            if (!string.IsNullOrWhiteSpace(printer.NetworkAddress) && string.IsNullOrWhiteSpace(printer.SerialNumber))
                await SearchServer(printer.NetworkAddress, printer.Name, cToken);
        });
    }

    private async Task SearchServer(string networkAddress, string printerName, CancellationToken cToken)
    {
        lock (remoteServers)
        {
            // Any address already probed, with or without a server, is skipped.
            if (remoteServers.ContainsKey(networkAddress))
                return;
        }

        try
        {
            var server = await agentHttpClient.IsPrintServer(networkAddress, cToken);
            lock (remoteServers)
            {
                remoteServers[networkAddress] = server;
            }
            Log.Information("{0} is a shared printer pointing to a remote {1} server located in {2}", printerName, server.PlatformName, server.Address);
        }
        catch
        {
            // if there is no TORRELIO Print Agent running, the printer is a direct queue
            lock (remoteServers)
            {
                // Any exception, cancellation included, is recorded as no server for this address.
                remoteServers[networkAddress] = null;
            }
            Log.Information("{0} Is a direct printer", printerName);
        }
    }

    public bool TryGetRemoteServer(string networkAddress, string serialNumber, out RemoteServer remoteServer, CancellationToken cToken)
    {
        // Uses the same filter as the probe: a printer with a serial number, or without an
        // address, never has a remote server.
        if (!string.IsNullOrWhiteSpace(serialNumber) || string.IsNullOrWhiteSpace(networkAddress))
        {
            remoteServer = null;
            return false;
        }
            
        
        lock (remoteServers)
        {
            if (remoteServers.TryGetValue(networkAddress, out var value))
            {
                remoteServer = value;
                // A cached null means the address was probed and is direct, so this returns false
                // with a null server.
                return value != null;
            }
        }

        remoteServer = null;
        return false;
    }

    public void ConnectLocalPopUpToRemoteServer(string serverAddress, CancellationToken cToken)
    {
        // Each local pop-up client gets a PrintServer call carrying the address; the sends are
        // started and not awaited.
        foreach (var localUser in popUpClients.GetLocalUsers())
            localUser.Client.SendAsync("PrintServer", serverAddress, cToken);
    }
    
    public void ConnectLocalPopUpToRemotePublicServer(string serverAddress, string token, CancellationToken cToken)
    {
        // Same as above, but calls PublicPrintServer with both the address and the token.
        foreach (var localUser in popUpClients.GetLocalUsers())
            localUser.Client.SendAsync("PublicPrintServer", serverAddress, token, cToken);
    }
}
