/*
 * Registry of live agent clients keyed by the host part of the server address, so servers that
 * differ only in scheme or port share one entry. Every access locks the dictionary. AddClient
 * replaces an existing entry without disposing it, Remove disposes the client it takes out, and
 * CloseAll disposes every client and empties the registry.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Infra.SignalR.Agent
{
    public class AgentSignalRClientManager : IAgentSignalRClientManager
    {
        private readonly Dictionary<string, IAgentSignalRClient> clients = [];

        public void AddClient(RemoteServer server, IAgentSignalRClient client)
        {
            Serilog.Log.Debug("[{0}] Adding client", server.Address);

            lock (clients)
                clients[server.Address.Host] = client;
        }

        public void CloseAll()
        {
            Serilog.Log.Debug("Closing all connections");

            lock (clients)
            {
                foreach (var client in clients.Values)
                    client?.Dispose();

                clients.Clear();
            }
        }

        public bool Exists(RemoteServer server)
        {
            lock (clients)
                return clients.ContainsKey(server.Address.Host);
        }

        public bool TryGetClient(string hostAddress, out IAgentSignalRClient client)
        {
            lock (clients)
            {
                // A stored null counts as absent, so callers get false rather than a null client.
                bool containsValue = clients.TryGetValue(hostAddress, out var temp) && temp is not null;
                client = containsValue ? temp : null;
                return containsValue;
            }
        }

        public void Remove(string hostAddress)
        {
            Serilog.Log.Debug("[{0}] Removing client", hostAddress);

            lock (clients)
            {
                if (clients.TryGetValue(hostAddress, out var client))
                {
                    clients.Remove(hostAddress);
                    client.Dispose();
                }
            }
        }
    }
}
