/*
 * Registers user stations against virtual queues on the server side and lists the stations that
 * use a queue. RegisterStation checks that the token and the queue named in the caller's claims
 * both exist. It then creates or refreshes the station row through GetOrUpdate, and only after
 * that asks the token service for a new station token, so a failed lookup writes nothing.
 * UnregisterStation and GetAll catch the exceptions from their database work and return failed
 * results carrying an error code instead of throwing.
 */
using FluentResults;
using CalleNix.Domain.Commons.Database;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Features.PopUps.Hubs;
using CalleNix.Domain.Models.Entities.PublicServer;
using CalleNix.Domain.Models.VirtualQueues;

namespace CalleNix.Application.Services.ServerSide
{
    public class UserStationService : IUserStationService
    {
        private readonly IUserStationTokenService tokenService;
        private readonly IVirtualQueuesService virtualQueuesService;
        private readonly IPublicServerUnitOfWork unitOfWork;
        private readonly IPublicPopUpsClients publicPopUpsClients;

        public UserStationService(
            IUserStationTokenService tokenService, 
            IVirtualQueuesService virtualQueuesService,
            IPublicServerUnitOfWork unitOfWork,
            IPublicPopUpsClients publicPopUpsClients)
        {
            this.tokenService = tokenService;
            this.virtualQueuesService = virtualQueuesService;
            this.unitOfWork = unitOfWork;
            this.publicPopUpsClients = publicPopUpsClients;
        }

        /// <summary>
        /// The token string from CreateUserStationToken converts implicitly to a successful Result.
        /// The token check runs before the queue check, so when both are missing the caller gets
        /// InvalidToken.
        /// </summary>
        public async Task<Result<string>> RegisterStation(Guid strongName, string hostName, string ipAddress, VirtualQueueClaims claims, CancellationToken cToken)
        {
            ServerLog.Debug("Station with ID: \"{0}\", hostname: \"{1}\", ipAddress: \"{2}\", is trying to register", strongName, hostName, ipAddress);
            VirtualQueueEntity? queue = await this.virtualQueuesService.GetById(claims.VirtualQueueId, cToken);
            var virtualQueueToken = await this.unitOfWork.VirtualQueueTokenEntityRepository.GetById(claims.TokenId, cToken);
            if (virtualQueueToken == null)
            {
                return Result.Fail(new Error("").WithMetadata(Metadatas.ErrorCode, ErrorCodes.InvalidToken));
            }
            if (queue == null)
            {
                return Result.Fail(new Error("").WithMetadata(Metadatas.ErrorCode, ErrorCodes.VirtualQueueNotFound));
            }

            var station = await this.GetOrUpdate(strongName, hostName, ipAddress, cToken);

            return await tokenService.CreateUserStationToken(queue, station, cToken);
        }

        /// <summary>
        /// Looks the station up using strongName as its key. A new row gets the fixed agent version
        /// shown, an empty MAC address and "Unknown" as its system; these values stay until
        /// VirtualQueuesJobService.UpdateStationInfo overwrites them during a print. An existing
        /// row is written only when its host name or IP address has changed, so a repeat
        /// registration from an unchanged machine costs a single read.
        /// </summary>
        public async Task<UserStationEntity> GetOrUpdate(Guid strongName, string hostName, string ipAddress, CancellationToken cToken)
        {
            UserStationEntity? userStation = await this.unitOfWork.UserStationRepository.GetById(strongName, cToken);
            if (userStation == null)
            {
                ServerLog.Debug("Registering new user station in the database. Hostname: {0} | Ip: {1}", hostName, ipAddress);
                userStation = new UserStationEntity() { HostName = hostName, Id = strongName, IpAddress = ipAddress, AgentVersion = "5.25.0", MacAddress = "", OperationalSystem = "Unknown" };
                await this.unitOfWork.UserStationRepository.Add(userStation, cToken);
            }
            else if (userStation.HostName != hostName || userStation.IpAddress != ipAddress)
            {
                ServerLog.Debug("The user station is already registed in the database. Updating information. Hostname: {0} | Ip: {1}", hostName, ipAddress);

                userStation.HostName = hostName;
                userStation.IpAddress = ipAddress;
                await this.unitOfWork.UserStationRepository.Update(userStation, cToken);
            }

            return userStation;
        }

        /// <summary>
        /// Exceptions other than DatabaseOperationException, cancellation included, are logged and
        /// fall through to the Unknown failure at the end, so errors from the token deletion never
        /// escape as exceptions.
        /// </summary>
        public async Task<Result> UnregisterStation(Guid userStationId, Guid virtualQueueId, CancellationToken cToken)
        {
            ServerLog.Debug("Station {0} is trying to unregister from the virtual queue with ID {1}", userStationId, virtualQueueId);
            try
            {
                await tokenService.DeleteUserStationTokenByVirtualQueue(userStationId, virtualQueueId, cToken);

                return Result.Ok();
            }
            catch (DatabaseOperationException dbEx)
            {
                ServerLog.Error(dbEx, "Database error");
                return Result.Fail(new Error("").WithMetadata(Metadatas.ErrorCode, ErrorCodes.DatabaseError));
            }
            catch (Exception ex)
            {
                ServerLog.Error(ex, "Error unregistering station");
            }

            return Result.Fail(new Error("").WithMetadata(Metadatas.ErrorCode, ErrorCodes.Unknown));
        }

        /// <summary>
        /// Lists only the stations that hold at least one token for the given queue, each with a
        /// Banned flag taken from the ban table. For example, with stations A, B and C, tokens for
        /// A and C, and a ban row for C whose Banned is false, the result is A and C, neither
        /// banned. Each station scans both the token list and the ban list.
        /// </summary>
        public async Task<Result<List<UserStationQuery>>> GetAll(Guid virtualQueueId, CancellationToken cToken)
        {
            try
            {
                var allUserStations = await this.unitOfWork.UserStationRepository.GetAll(cToken);
                var bans = await this.unitOfWork.BannedUserStationsRepository.GetAll(cToken);
                var tokensInUse = await this.unitOfWork.UserStationTokenEntityRepository.GetAllByVirtualQueueId(virtualQueueId, cToken);

                return allUserStations
                    .Where(u => tokensInUse.Exists(t => t.UserStationId == u.Id)) // only havve the ones which have available tokens
                    .Select(u => {
                        return new UserStationQuery()
                        {
                            Banned = bans.Exists(b => b.StrongName == u.Id && b.Banned),
                            HostName = u.HostName,
                            Id = u.Id
                        };
                    }).ToList();
            }
            catch (DatabaseOperationException dbEx)
            {
                ServerLog.Error(dbEx, "Database error");
                return Result.Fail(new Error("").WithMetadata(Metadatas.ErrorCode, ErrorCodes.DatabaseError));
            }
            catch (Exception ex)
            {
                ServerLog.Error(ex, "Error listing user stations");
            }

            return Result.Fail(new Error("").WithMetadata(Metadatas.ErrorCode, ErrorCodes.Unknown));
        }
    }
}
