/*
 * Declares a try-pattern factory producing an IAgentSignalRClient for a RemoteServer, with
 * cancellation.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Infra.ExternalServices.Agent;

public interface IAgentSignalRClientFactory
{
    public bool TryCreate(RemoteServer server, out IAgentSignalRClient client, CancellationToken cToken);
}
