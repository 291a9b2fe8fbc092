/*
 * Persistence contract for virtual queue records keyed by GUID. It includes a name-based existence
 * check, and the lookup by id may return null.
 */
namespace CalleNix.Domain.Commons.Database.Repositories;

using CalleNix.Domain.Models.Entities.PublicServer;
using System.Threading;

public interface IVirtualQueueEntityRepository
{
    Task Add(VirtualQueueEntity virtualQueueEntity, CancellationToken cToken);
    Task Update(VirtualQueueEntity virtualQueueEntity, CancellationToken cToken);
    Task Delete(Guid id, CancellationToken cToken);
    Task<List<VirtualQueueEntity>> GetAll(CancellationToken cToken);
    Task<VirtualQueueEntity?> GetById(Guid id, CancellationToken cToken);
    Task<bool> ExistsAsNoTracking(string virtualQueueName, CancellationToken cToken);
    /// <summary>
    /// Sets or clears the orphaned flag of one queue by its id.
    /// </summary>
    Task UpdateOrphanedStatus(Guid id, bool orphaned, CancellationToken cToken);
}
