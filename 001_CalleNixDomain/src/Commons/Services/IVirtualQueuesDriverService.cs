/*
 * Looks up the driver name for a virtual queue, given either its id or the loaded entity, and
 * returns it in a Result.
 */
namespace CalleNix.Domain.Commons.Services;

using FluentResults;
using CalleNix.Domain.Models.Entities.PublicServer;
using System.Threading;

public interface IVirtualQueuesDriverService
{
    Task<Result<string>> GetVirtualQueueDriver(Guid virtualQueueId, CancellationToken cToken);
    Task<Result<string>> GetVirtualQueueDriver(VirtualQueueEntity virtualQueue, CancellationToken cToken);

}
