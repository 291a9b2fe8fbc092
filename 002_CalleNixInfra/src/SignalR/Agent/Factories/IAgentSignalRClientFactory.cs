/*
 * Tries to create an agent SignalR client for a server from a token, returning whether it
 * succeeded.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Infra.SignalR.Agent.Factories;

public interface IAgentSignalRClientFactory
{
    bool TryCreate(RemoteServer server, bool publicServer, string token, out IAgentSignalRClient client);
}
