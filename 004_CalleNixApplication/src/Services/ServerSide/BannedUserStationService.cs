/*
 * Keeps a user station's ban record in the public-server store in step with its virtual-queue
 * tokens. DeleteUserStation removes one token, lifts the ban through SetBanStatus once no tokens
 * remain, and tells the station's pop-up client. VerifyBan reads the record to refuse banned
 * stations. The write methods log failures and return a failed Result whose ErrorCode metadata
 * separates database errors from other errors, while VerifyBan lets repository exceptions reach
 * its caller.
 */
using FluentResults;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Database;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Features.PopUps.Hubs;
using CalleNix.Domain.Models.Entities.PublicServer;

namespace CalleNix.Application.Services.ServerSide;

public class BannedUserStationService : IBannedUserStationService
{
    public BannedUserStationService(
        IPublicServerUnitOfWork unitOfWork,
        IPublicPopUpsClients popUpClients
    )
    {
        this.unitOfWork = unitOfWork;
        this.popUpClients = popUpClients;
    }

    public async Task<Result> DeleteUserStation(
        Guid userStationId,
        Guid virtualQueueId,
        CancellationToken cToken
    )
    {
        ServerLog.Debug(
            "Deleting virtual queue {0} from the user station {1}",
            virtualQueueId,
            userStationId
        );

        try
        {
            await unitOfWork.UserStationTokenEntityRepository.DeleteByVirtualQueueIdAndUserStationId(
                userStationId,
                virtualQueueId,
                cToken
            );

            // The lookup may return null, in which case the null-conditional call below skips the
            // notification.
            var client = popUpClients.GetUserByUserStationId(userStationId);

            var tokens = await unitOfWork.UserStationTokenEntityRepository.GetAllByUserStationId(
                userStationId,
                cToken
            );

            // The tokens are counted after the delete, so the list is empty only when the removed
            // token was the station's last one. The Result of SetBanStatus is not checked, so this
            // method returns Ok either way.
            if (tokens.Count == 0)
                await SetBanStatus(userStationId, false, cToken);

            client?.DeleteVirtualQueue(virtualQueueId);

            return Result.Ok();
        }
        catch (DatabaseOperationException dbExp)
        {
            ServerLog.Error(dbExp, "Database error");

            // The error message is empty, so callers read the ErrorCode metadata instead.
            return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.DatabaseError));
        }
        catch (Exception exp)
        {
            ServerLog.Error(
                exp,
                "Error deleting virtual queue {0} from the user station {1}",
                virtualQueueId,
                userStationId
            );
        }

        // Reached only after a non-database exception has been logged.
        return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.Unknown));
    }

    /// <summary>
    /// Unbanning deletes the row rather than storing Banned = false, so a station with no row
    /// counts as not banned. For example, banned = true with no row adds one, banned = true with a
    /// row updates it, and banned = false with no row changes nothing and returns Ok.
    /// </summary>
    public async Task<Result> SetBanStatus(Guid userStationId, bool banned, CancellationToken cToken)
    {
        ServerLog.Debug(
            "Setting the station's ban status. UserStationId: {0}. Banned: {1}",
            userStationId,
            banned
        );

        try
        {
            var userStation = await unitOfWork.BannedUserStationsRepository.GetByStrongName(userStationId, cToken);

            if (!banned)
            {
                if (userStation is not null)
                    await unitOfWork.BannedUserStationsRepository.Delete(userStationId, cToken);
            }
            else if (userStation is null)
            {
                userStation = new BannedUserStationEntity { StrongName = userStationId, Banned = banned };

                await unitOfWork.BannedUserStationsRepository.Add(userStation, cToken);
            }
            else
            {
                userStation.Banned = banned;

                await unitOfWork.BannedUserStationsRepository.Update(userStation, cToken);
            }

            return Result.Ok();
        }
        catch (DatabaseOperationException exp)
        {
            ServerLog.Error(exp, "Database error");

            return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.DatabaseError));
        }
        catch (Exception exp)
        {
            ServerLog.Error(exp, "Error updating ban status");
        }

        return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.Unknown));
    }

    /// <summary>
    /// A missing row or a row with Banned set to false passes, and only a row with Banned set to
    /// true yields StationIsBanned.
    /// </summary>
    public async Task<Result> VerifyBan(Guid userStationId, CancellationToken cToken)
    {
        var userStation = await unitOfWork.BannedUserStationsRepository.GetByStrongName(userStationId, cToken);

        if (userStation is null)
            return Result.Ok();

        if (userStation.Banned)
            return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.StationIsBanned));

        return Result.Ok();
    }

    private readonly IPublicServerUnitOfWork unitOfWork;
    private readonly IPublicPopUpsClients popUpClients;
}
