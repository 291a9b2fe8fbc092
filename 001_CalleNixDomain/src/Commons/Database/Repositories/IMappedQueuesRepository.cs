/*
 * Stores mappings between virtual queues and print queues. Entries are written by add-or-update,
 * removed by name, and found by virtual queue id or print queue name, and either lookup may return
 * null.
 */
namespace CalleNix.Domain.Commons.Database.Repositories;

using CalleNix.Domain.Models.Entities.PublicServer;
using System.Threading;

public interface IMappedQueuesRepository
{
    Task AddOrUpdate(MappedQueueEntity entity, CancellationToken cToken);
    Task Remove(string name, CancellationToken cToken);
    Task<List<MappedQueueEntity>> GetAll(CancellationToken cToken);
    Task<MappedQueueEntity?> GetByVirtualQueueId(Guid id, CancellationToken cToken);
    Task<MappedQueueEntity?> GetByPrintQueue(string printQueueName, CancellationToken cToken);
}
