/*
 * Tracks pop-up clients connected through PublicPopUpsHub, the user-station flow. Each
 * registration is stored by its user station id and, separately, by machine name, so a client can
 * be found by either. UnregisterClient removes a connection from both maps.
 * DisconnectAllByUserStationId sends a Disconnect message to matching clients and drops them from
 * the station map only. Each dictionary is guarded by locking on itself, and the single lookups
 * return a new PopUpUser bound to the connection's client proxy.
 */
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.Loggers;

namespace CalleNix.Domain.Features.PopUps.Hubs;

// NOTE: Duplicated to have distinct flows
public class PublicPopUpsClients : IPublicPopUpsClients
{
    private readonly IHubContext<PublicPopUpsHub> publicPopUps;
    // This dictionary will do a cache with the user stations Clientes Popup
    private readonly Dictionary<string, PopUpUser> virtualQueuesUsers = new();
    /// <summary>
    /// Keyed by machine name. A later registration from the same host replaces the earlier one,
    /// even if it comes from a different station.
    /// </summary>
    private readonly Dictionary<string, PopUpUser> virtualQueuesUsersByHostName = new();
    public PublicPopUpsClients(IHubContext<PublicPopUpsHub> publicPopUps)
    {
        this.publicPopUps = publicPopUps;
    }

    public void RegisterVirtualQueuesClient(string userName, string domainName, string machineName, string userStationId, string connectionId)
    {
        var user = new PopUpUser(connectionId, userName, domainName, machineName, userStationId);

        if(ServerLog.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            ServerLog.Debug("Registering VirtualQueue PopUpClient: {0}", JsonSerializer.Serialize(user));

        lock (virtualQueuesUsers)
        {
            // The same station with the same connection id changes nothing, including the
            // host-name map.
            if (virtualQueuesUsers.TryGetValue(userStationId, out var existingUser) && existingUser.ConnectionId == connectionId)
                return;

            virtualQueuesUsers[userStationId] = user;
        }

        // The two locks are taken one after the other and never nested.
        lock (virtualQueuesUsersByHostName)
        {
            virtualQueuesUsersByHostName[user.MachineName] = user;
        }
    }

    public void UnregisterClient(string connectionId)
    {
        ServerLog.Debug("Unregistering PopUp user with connectionId: {0}", connectionId);

        lock (virtualQueuesUsers)
        {
            var keysToRemove = virtualQueuesUsers.Where(u => u.Value.ConnectionId == connectionId).ToList();
            foreach (var key in keysToRemove)
            {
                virtualQueuesUsers.Remove(key.Key);
            }
        }

        lock (virtualQueuesUsersByHostName)
        {
            var keysToRemove = virtualQueuesUsersByHostName.Where(u => u.Value.ConnectionId == connectionId).ToList();
            foreach (var key in keysToRemove)
            {
                virtualQueuesUsersByHostName.Remove(key.Key);
            }
        }
    }

    public IPopUpUser? GetUserByUserStationId(Guid userStationId)
    {
        // Guid.Empty is treated as no station and returns null without logging.
        if (userStationId == Guid.Empty)
            return null;

        JobContext.Logger.Debug("Searching for user station PopUp user with id: {0}", userStationId);

        lock (virtualQueuesUsers)
        {
            // Guid.ToString gives the lowercase hyphenated "D" form, so this matches only if the
            // claim value was registered in that same form.
            if (virtualQueuesUsers.TryGetValue(userStationId.ToString(), out var value))
            {
                return new PopUpUser(value, publicPopUps.Clients.Client(value.ConnectionId));
            }
        }

        return null;
    }

    public void DisconnectAllByUserStationId(Guid userStationId, CancellationToken cToken)
    {
        var guidStr = userStationId.ToString();

        var userStationIdsToRemove = new List<string>();

        lock (virtualQueuesUsers)
        {
            // Matches on Address, which RegisterVirtualQueuesClient fills with the station id.
            foreach (var userStation in virtualQueuesUsers.Cast<KeyValuePair<string,PopUpUser>>().Where(userStation => userStation.Value.Address == guidStr))
            {
                // The send is not awaited, so the lock is never held across a network call.
                // Failures go only to the debug log. Entries in the host-name map stay until
                // UnregisterClient removes them.
                _= DisconnectPublicPopupClient(userStation.Value.ConnectionId, cToken);
                userStationIdsToRemove.Add(userStation.Key);
            }

            // Keys are removed in a second loop because the first loop is still enumerating
            // virtualQueuesUsers.
            foreach (var userStationIdToRemove in userStationIdsToRemove)
            {
                virtualQueuesUsers.Remove(userStationIdToRemove);
            }
        }
    }

    private async Task DisconnectPublicPopupClient(string connectionId, CancellationToken cToken)
    {
        // Every exception is caught, including cancellation through cToken, so a failed Disconnect
        // send is only logged at debug level.
        try
        {
            await publicPopUps.Clients.Client(connectionId).SendAsync("Disconnect", cToken);
            ServerLog.Debug("Client {0} has been disconnected successfully", connectionId);
        }
        catch (Exception ex)
        {
            ServerLog.Debug(ex, "Failed to disconnect client {0}", connectionId);
        }
    }

    public List<IPopUpUser> GetAll()
    {
        lock (virtualQueuesUsers)
        {
            var usersList = virtualQueuesUsers.Values;

            var cUsers = usersList.Count;
            var iPopUpUserListOut = new List<IPopUpUser>(cUsers);
            // SetCount sizes the list up front and AsSpan writes straight into its backing array.
            // This holds only because the lock keeps the count fixed while copying.
            System.Runtime.InteropServices.CollectionsMarshal.SetCount(iPopUpUserListOut, cUsers);
            var iPopUpUserOutSpan = System.Runtime.InteropServices.CollectionsMarshal.AsSpan(iPopUpUserListOut);
            int c = 0;
            foreach (var user in usersList)
            {
                // Stored instances are returned as they are, without the client proxy that the
                // single-user lookups attach.
                iPopUpUserOutSpan[c] = user;
                c++;
            }
            return iPopUpUserListOut;
        }
    }

    public IPopUpUser? GetUserByHostName(string hostName)
    {
        lock (virtualQueuesUsersByHostName)
        {
            // The host-name lookup uses the dictionary's default comparer, so it is
            // case-sensitive.
            if (virtualQueuesUsersByHostName.TryGetValue(hostName, out var value))
            {
                return new PopUpUser(value, publicPopUps.Clients.Client(value.ConnectionId));
            }
        }

        return null;
    }
}
