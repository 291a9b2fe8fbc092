/*
 * Declares tracking one IAgentSignalRClient per RemoteServer, checking existence, adding, and
 * closing all.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Infra.ExternalServices.Agent;

public interface IAgentSignalRClientManager
{
    bool Exists(RemoteServer server);
    void AddClient(RemoteServer server, IAgentSignalRClient client);
    void CloseAll();
}
