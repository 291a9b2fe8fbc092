/*
 * Asks a server address whether it is a print server, returning a RemoteServer asynchronously.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.ExternalServices.Agent
{
    public interface IAgentHttpClient
    {
        Task<RemoteServer> IsPrintServer(string serverAddress, CancellationToken cToken);
    }
}
