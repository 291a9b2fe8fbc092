/*
 * Creates a token string for a user station on a virtual queue, and deletes that station's tokens
 * for one queue.
 */
namespace CalleNix.Domain.Commons.Services;

using CalleNix.Domain.Models.Entities.PublicServer;
using System.Threading;
using System.Threading.Tasks;

public interface IUserStationTokenService
{
    Task<string> CreateUserStationToken(VirtualQueueEntity queue, UserStationEntity userStation, CancellationToken cToken);
    Task DeleteUserStationTokenByVirtualQueue(Guid userStationId, Guid virtualQueueId, CancellationToken cToken);
}
