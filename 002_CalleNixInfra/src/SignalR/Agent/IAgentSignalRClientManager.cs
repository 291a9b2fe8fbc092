/*
 * Tracks agent SignalR clients, which are added per remote server, found or removed by host
 * address, and closed all together.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Infra.SignalR.Agent;

public interface IAgentSignalRClientManager
{
    bool Exists(RemoteServer server);
    void AddClient(RemoteServer server, IAgentSignalRClient client);
    void CloseAll();
    void Remove(string hostAddress);
    bool TryGetClient(string hostAddress, out IAgentSignalRClient client);
}
