/*
 * Maps a virtual queue to a print queue on a server address, unmaps it by virtual queue id, and
 * lists all mappings; map and unmap both return a Result.
 */
namespace CalleNix.Domain.Commons.Services;

using FluentResults;
using CalleNix.Domain.Models.Entities.PublicServer;
using CalleNix.Domain.Models.VirtualQueues;
using System.Threading;
using System.Threading.Tasks;

public interface IMappedQueuesService
{
    Task<Result> MapVirtualQueue(AddMappedQueueInput input, string serverAddress, Guid virtualQueueId, CancellationToken cToken);
    Task<Result> UnmapVirtualQueue(Guid virtualQueueId, CancellationToken cToken);
    Task<List<MappedQueueEntity>> GetAll(CancellationToken cToken);
}
