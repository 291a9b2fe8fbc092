/*
 * Groups the five public-server repositories so one object can hand them out: user stations,
 * virtual queues, queue tokens, station tokens and banned stations.
 */
namespace CalleNix.Domain.Commons.Database;

using CalleNix.Domain.Commons.Database.Repositories;

public interface IPublicServerUnitOfWork
{
    IUserStationEntityRepository UserStationRepository { get; }
    IVirtualQueueEntityRepository VirtualQueueRepository { get; }
    IVirtualQueueTokenEntityRepository VirtualQueueTokenEntityRepository { get; }
    IUserStationTokenEntityRepository UserStationTokenEntityRepository { get; }
    IBannedUserStationsRepository BannedUserStationsRepository { get; }
}
