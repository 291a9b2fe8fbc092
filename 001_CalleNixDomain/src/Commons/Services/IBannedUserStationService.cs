/*
 * Sets or checks a user station's ban status and deletes a station from a virtual queue. Each call
 * reports success or failure as a Result.
 */
namespace CalleNix.Domain.Commons.Services;

using FluentResults;
using System.Threading;
using System.Threading.Tasks;

public interface IBannedUserStationService
{
    Task<Result> SetBanStatus(Guid userStationId, bool banned, CancellationToken cToken);
    Task<Result> VerifyBan(Guid userStationId, CancellationToken cToken);
    Task<Result> DeleteUserStation(Guid userStationId, Guid virtualQueueId, CancellationToken cToken);
}
