/*
 * Gets or creates the token for a virtual queue, with flags for creating a new one when the
 * existing token is expired or deleted, and deletes a queue's token.
 */
namespace CalleNix.Domain.Commons.Services;

using FluentResults;
using System.Threading;

public interface IVirtualQueuesTokenService
{
    Task<Result<string>> GetOrCreateVirtualQueueToken(Guid virtualQueueId, bool createNewIfExpired, bool createNewIfDeleted, CancellationToken cToken);
    Task<Result> DeleteVirtualQueueToken(Guid virtualQueueId, CancellationToken cToken);
}
