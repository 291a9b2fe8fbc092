/*
 * Declares a registry of clients tied to user stations. Clients register and unregister by
 * connection, lookups go by station id or host name, and one call disconnects every client of a
 * station.
 */
namespace CalleNix.Domain.Features.PopUps.Hubs;

public interface IPublicPopUpsClients
{
    void RegisterVirtualQueuesClient(string userName, string domainName, string machineName, string userStationId, string connectionId);

    IPopUpUser? GetUserByUserStationId(Guid userStationId);

    IPopUpUser? GetUserByHostName(string hostName);

    void DisconnectAllByUserStationId(Guid userStationId, CancellationToken cToken);

    List<IPopUpUser> GetAll();

    void UnregisterClient(string connectionId);
}
