/*
 * Persistence contract for virtual queue tokens, each with its own GUID id. Tokens can also be
 * listed or removed in bulk by the virtual queue id they belong to, and GetById may return null.
 */
using CalleNix.Domain.Models.Entities.PublicServer;
using System.Threading;

namespace CalleNix.Domain.Commons.Database.Repositories;

public interface IVirtualQueueTokenEntityRepository
{
    Task Add(VirtualQueueTokenEntity tokenEntity, CancellationToken cToken);
    Task Update(VirtualQueueTokenEntity tokenEntity, CancellationToken cToken);
    Task Delete(Guid id, CancellationToken cToken);
    Task DeleteByVirtualQueueId(Guid id, CancellationToken cToken);
    Task<List<VirtualQueueTokenEntity>> GetAll(CancellationToken cToken);
    Task<List<VirtualQueueTokenEntity>> GetAllByVirtualQueue(Guid virtualQueueId, CancellationToken cToken);
    Task<VirtualQueueTokenEntity?> GetById(Guid id, CancellationToken cToken);
}
