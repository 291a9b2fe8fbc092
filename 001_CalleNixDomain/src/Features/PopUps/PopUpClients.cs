/*
 * Keeps track of the popup clients that are connected, indexed three ways: by user and address, by
 * address alone, and as a list of clients on this machine. RegisterClient adds a client to all
 * three, and UnregisterClient removes a connection id from all of them. GetUser tries the
 * user-and-address key first and then falls back to any client at that address. Each collection is
 * guarded by its own lock.
 */
namespace CalleNix.Domain.Features.PopUps
{
    using System.Text.Json;
    using CalleNix.Domain.Commons.Contexts;
    using Serilog;

    public class PopUpClients : IPopUpClients
    {
        /// <summary>
        /// The key is a hash of the lowercased user name and address, so lookups ignore case. It
        /// only matches within one process, because HashCode values are seeded per process.
        /// </summary>
        private readonly Dictionary<int, PopUpUser> users = [];
        private readonly List<PopUpUser> localUsers = [];
        /// <summary>
        /// Keyed by the address exactly as given, so this fallback lookup is case-sensitive, unlike
        /// the users key.
        /// </summary>
        private readonly Dictionary<string, List<PopUpUser>> machines = [];

        public IPopUpUser? GetUser(string userName, string address)
        {
            // A whitespace-only address is rejected, but a whitespace-only user name is not.
            if (string.IsNullOrEmpty(userName) || string.IsNullOrWhiteSpace(address))
                return null;

            int id = HashCode.Combine(userName.ToLower(), address.ToLower());
            JobContext.Logger.Debug("Searching for PopUp user with id: {0}", id);

            lock (users)
            {
                if (users.TryGetValue(id, out PopUpUser? popUpUser))
                {
                    return popUpUser;
                }
            }
            lock (machines)
            {
                // The fallback returns the oldest client still registered at that address,
                // whatever user it belongs to.
                if (machines.TryGetValue(address, out List<PopUpUser>? list) && list != null && list.Count > 0)
                {
                    return list[0];
                }
            }
            return null;
        }
        
        public void RegisterClient(string userName, string domainName, string machineName, string address, string connectionId, Microsoft.AspNetCore.SignalR.ISingleClientProxy client)
        {
            int id = HashCode.Combine(userName.ToLower(), address.ToLower());

            PopUpUser user = new(connectionId, userName, domainName, machineName, address, client);

            Log.Debug("Registering PopUpClient: {0}", JsonSerializer.Serialize(user));

            // A client counts as local when the machine name it reported equals this machine's
            // name, ignoring case.
            bool isLocalAddress = string.Equals(machineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase);

            lock (users)
            {
                if (users.TryGetValue(id, out PopUpUser? existing))
                {
                    Log.Warning("User already registered, replacing previous connection");
                    // The old connection is removed from all three collections before the new one
                    // replaces it. This call re-enters the users lock, which Monitor allows on the
                    // same thread.
                    UnregisterClient(existing.ConnectionId);
                }
                users[id] = user;
            }
            if (isLocalAddress)
            {
                lock (localUsers)
                {
                    localUsers.Add(user);
                }
            }
            lock (machines)
            {
                List<PopUpUser>? list;
                if (!machines.TryGetValue(address, out list))
                {
                    list = [];
                    machines[address] = list;
                }
                list.Add(user);
            }
        }

        public void UnregisterClient(string connectionId)
        {
            Log.Debug("Unregistering PopUp user with connectionId: {0}", connectionId);

            lock (users)
            {
                // The matches are copied with ToList so that entries can be removed without
                // changing the dictionary while it is being enumerated.
                foreach (KeyValuePair<int, PopUpUser> pair in users.Where(u => u.Value.ConnectionId == connectionId).ToList())
                {
                    users.Remove(pair.Key);
                }
            }

            lock (localUsers)
            {
                localUsers.RemoveAll(u => u.ConnectionId == connectionId);
            }

            lock (machines)
            {
                List<string> keysToRemove = [];
                foreach (KeyValuePair<string, List<PopUpUser>> pair in machines)
                {
                    pair.Value.RemoveAll(u => u.ConnectionId == connectionId);
                    // An empty address list is dropped so the machines dictionary does not hold
                    // empty entries.
                    if (pair.Value.Count == 0)
                        keysToRemove.Add(pair.Key);
                }
                foreach (string key in keysToRemove)
                {
                    machines.Remove(key);
                }
            }
        }

        public List<PopUpUser> GetLocalUsers()
        {
            lock (localUsers)
            {
                // A copy is returned so callers can iterate it without holding the lock.
                return [.. localUsers];
            }
        }
    }
}
