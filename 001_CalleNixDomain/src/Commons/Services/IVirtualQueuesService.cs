/*
 * Creates, updates, deletes and lists virtual queues. Creation returns a string inside its Result,
 * and GetById may return null.
 */
namespace CalleNix.Domain.Commons.Services;

using FluentResults;
using CalleNix.Domain.Models.Entities.PublicServer;
using CalleNix.Domain.Models.VirtualQueues;
using System.Threading;
using System.Threading.Tasks;

public interface IVirtualQueuesService
{
    Task<Result<string>> CreateVirtualQueue(VirtualQueuesCreateInput input, CancellationToken cToken);
    Task<Result> DeleteVirtualQueue(Guid virtualQueueId, CancellationToken cToken);
    Task<Result> UpdateVirtualQueue(VirtualQueuesUpdateInput input, CancellationToken cToken);
    Task<VirtualQueueEntity?> GetById(Guid id, CancellationToken cToken);
    Task<List<VirtualQueueEntity>> GetAll(CancellationToken cToken);

    /// <summary>
    /// These two calls set or remove orphaned status by id alone, unlike the repository's
    /// UpdateOrphanedStatus, which takes a boolean.
    /// </summary>
    Task SetOrphanedStatus(Guid id, CancellationToken cToken);
    Task RemoveOrphanedStatus(Guid id, CancellationToken cToken);
}
