/*
 * Persistence contract for user station tokens, each tied to a user station and a virtual queue.
 * Tokens can be added, then listed or deleted by either id or by both together.
 */
using CalleNix.Domain.Models.Entities.PublicServer;
using System.Threading;

namespace CalleNix.Domain.Commons.Database.Repositories;

public interface IUserStationTokenEntityRepository
{
    Task Add(UserStationTokenEntity entity, CancellationToken cToken);
    Task DeleteByVirtualQueueId(Guid id, CancellationToken cToken);
    Task DeleteByUserStationId(Guid id, CancellationToken cToken);
    /// <summary>
    /// Takes the user station id first and the virtual queue id second, which is the reverse of the
    /// order in the method name; the same holds for the next method.
    /// </summary>
    Task DeleteByVirtualQueueIdAndUserStationId(Guid userStationId, Guid virtualQueueId, CancellationToken cToken);
    Task<List<UserStationTokenEntity>> GetAllByVirtualQueueIdAndUserStationId(Guid userStationId, Guid virtualQueueId, CancellationToken cToken);
    Task<List<UserStationTokenEntity>> GetAllByVirtualQueueId(Guid virtualQueueId, CancellationToken cToken);
    Task<List<UserStationTokenEntity>> GetAllByUserStationId(Guid userStationId, CancellationToken cToken);
}
