/*
 * Keeps an in-memory registry of pop-up clients connected through the PopUpsHub SignalR hub and
 * picks the connection that should show a pop-up for a job. RegisterClient files each connection
 * in up to three places: under a hash of the lowercased user name and address, in a per-address
 * list, and in a local list when the address equals this machine's name. GetUser tries the exact
 * user-and-address key first. If that fails, it falls back to the first connection registered from
 * that address, except when the address is this machine. UnregisterClient removes a connection id
 * from all three collections. Each collection is guarded by locking on itself.
 */
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.Loggers;

namespace CalleNix.Domain.Features.PopUps.Hubs;

public class PopUpClients : IPopUpClients
{
    private readonly IHubContext<PopUpsHub> hubContext;
    /// <summary>
    /// Keyed by HashCode.Combine of the lowercased user name and address. HashCode is seeded per
    /// process, so these ids mean something only within the running process.
    /// </summary>
    private readonly Dictionary<int, PopUpUser> users = new();
    private readonly List<PopUpUser> localUsers = new();
    /// <summary>
    /// Maps the raw address string to every connection registered from it, in registration order.
    /// Index 0 is the one GetUser falls back to. Keys here compare case-sensitively, unlike the
    /// user id.
    /// </summary>
    private readonly Dictionary<string, List<PopUpUser>> machines = new();
    private static readonly JsonSerializerOptions jsonOpts = new() { WriteIndented = true };

    public PopUpClients(IHubContext<PopUpsHub> hubContext)
    {
        this.hubContext = hubContext;
    }

    public IPopUpUser? GetUser(string userName, string address)
    {
        if (string.IsNullOrEmpty(userName))
        {
            JobContext.Logger.Error("Cannot get PopUp user with empty userName");
            return null;
        }

        if (string.IsNullOrEmpty(address))
        {
            JobContext.Logger.Debug("Cannot get PopUp user with empty address");
            return null;
        }

        // Lowercasing makes the lookup ignore case, so "USER1" with "PC01" and "user1" with "pc01"
        // produce the same id as at registration.
        var id = HashCode.Combine(userName.ToLower(), address.ToLower());

        JobContext.Logger.Debug("Searching for PopUp user with id: {0} for user {1}, address {2}", id, userName, address);

        lock (users)
        {
            if (users.TryGetValue(id, out var value))
            {
                // Returns a new PopUpUser bound to the live client proxy for the stored connection
                // id, not the stored entry itself.
                var result = new PopUpUser(value, hubContext.Clients.Client(value.ConnectionId));
                JobContext.Logger.Debug("Found PopUp user: {0}", JsonSerializer.Serialize(result, jsonOpts));
                return result;
            }
        }

        lock (machines)
        {
            // An address equal to this machine's name, ignoring case, gets no fallback and returns
            // null. A pop-up then appears only if the exact user-and-address key matched.
            if (IsTheSameMachine(address))
            {
                JobContext.Logger.Debug("Job originated from the print server itself. Skipping popup fallback to avoid displaying popup in the print server session");
                return null;
            }

            // Count > 0 guards the value[0] access below.
            if (machines.TryGetValue(address, out var value) && value.Count > 0)
            {
                var result = new PopUpUser(value[0], hubContext.Clients.Client(value[0].ConnectionId));
                JobContext.Logger.Debug("Could not find the user by the Id. Using the first user in the machine: {0}", JsonSerializer.Serialize(result, jsonOpts));

                return result;
            }
        }

        JobContext.Logger.Debug("PopUp user not found for userName: {0}, address: {1}", userName, address);

        return null;
    }

    public void RegisterClient(string userName, string domainName, string machineName, string address, string connectionId)
    {
        var id = HashCode.Combine(userName.ToLower(), address.ToLower());

        var user = new PopUpUser(connectionId, userName, domainName, machineName, address);

        ServerLog.Debug("Registering PopUpClient: {0}", JsonSerializer.Serialize(user, jsonOpts));

        // An exact, case-sensitive match with the machine name decides whether the connection also
        // goes into localUsers.
        var isSameMachine = address == Environment.MachineName;

        lock (users)
        {
            // Re-registering the same key with the same connection id returns early and leaves
            // localUsers and machines untouched. A different connection id replaces the dictionary
            // entry, and the new user is still appended to the other lists.
            if (users.TryGetValue(id, out var existing) && existing.ConnectionId == connectionId)
                return;

            users[id] = user;
        }

        if (isSameMachine)
        {
            lock (localUsers)
            {
                localUsers.Add(user);
            }
        }

        lock (machines)
        {
            if (!machines.TryGetValue(address, out var value))
            {
                value = new List<PopUpUser>();
                machines[address] = value;
            }

            value.Add(user);
        }
    }

    public void UnregisterClient(string connectionId)
    {
        ServerLog.Debug("Unregistering PopUp user with connectionId: {0}", connectionId);

        lock (users)
        {
            // Matching entries are snapshotted, then removed by key. One connection can hold
            // several keys when it registered several addresses.
            var keysToRemove = users.Where(u => u.Value.ConnectionId == connectionId).ToList();
            foreach (var key in keysToRemove)
            {
                users.Remove(key.Key);
            }
        }

        lock (localUsers)
        {
            localUsers.RemoveAll(u => u.ConnectionId == connectionId);
        }

        lock (machines)
        {
            // Addresses left with no connections are collected during the loop and deleted
            // afterwards, so no address keeps an empty list.
            var emptyMachines = new List<string>();
            foreach (var kvp in machines)
            {
                kvp.Value.RemoveAll(u => u.ConnectionId == connectionId);
                if (kvp.Value.Count == 0)
                {
                    emptyMachines.Add(kvp.Key);
                }
            }

            foreach (var machine in emptyMachines)
            {
                machines.Remove(machine);
            }
        }
    }

    /// <summary>
    /// Builds a new list of new wrappers, so callers can iterate it after the lock is released.
    /// </summary>
    public List<PopUpUser> GetLocalUsers()
    {
        lock (localUsers)
        {
            var result = new List<PopUpUser>();
            foreach (var user in localUsers)
            {
                result.Add(new PopUpUser(user, hubContext.Clients.Client(user.ConnectionId)));
            }
            return result;
        }
    }

    private static bool IsTheSameMachine(string address)
    {
        return address.Equals(Environment.MachineName, StringComparison.InvariantCultureIgnoreCase);
    }
}
