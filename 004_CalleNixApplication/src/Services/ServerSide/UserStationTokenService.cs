/*
 * Issues and revokes the tokens that let a user station print to a virtual queue.
 * CreateUserStationToken builds a JWT and stores it in a row tied to both the station and the
 * queue. VirtualQueuesJobService.Print looks for such a row before it accepts a print.
 */
using CalleNix.Domain.Authorization;
using CalleNix.Domain.Commons.Database;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Models.Entities.PublicServer;
using System.Security.Claims;

namespace CalleNix.Application.Services.ServerSide
{
    public class UserStationTokenService : IUserStationTokenService
    {
        private readonly IPublicServerUnitOfWork unitOfWork;
        private readonly IJwtTokenFactory jwtTokenFactory;

        public UserStationTokenService(
            IPublicServerUnitOfWork unitOfWork, 
            IJwtTokenFactory jwtTokenFactory)
        {
            this.unitOfWork = unitOfWork;
            this.jwtTokenFactory = jwtTokenFactory;
        }

        public async Task<string> CreateUserStationToken(VirtualQueueEntity queue, UserStationEntity userStation, CancellationToken cToken)
        {
            // The token carries the queue ID, the station ID, the queue name and a UserStation
            // value under the role claim type that .NET's ClaimTypes.Role uses. It expires one
            // hundred years after the current UTC time.
            var newToken = jwtTokenFactory.CreateBase64JwtToken([
                new Claim("VirtualQueueId", queue.Id.ToString()),
                new Claim("UserStationId", userStation.Id.ToString()),
                new Claim("Name", queue.VirtualQueueName),
                new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", "UserStation")
            ], "agent-api", DateTime.UtcNow.AddYears(100));

            UserStationTokenEntity userStationToken = new UserStationTokenEntity
            {
                Token = newToken,
                UserStationId = userStation.Id,
                VirtualQueueId = queue.Id
            };
            // Every call adds a new row and nothing here removes earlier ones, so registering the
            // same station with the same queue twice leaves two rows.
            await this.unitOfWork.UserStationTokenEntityRepository.Add(userStationToken, cToken);

            return newToken;
        }

        public async Task DeleteUserStationTokenByVirtualQueue(Guid userStationId, Guid virtualQueueId, CancellationToken cToken)
        {
            await this.unitOfWork.UserStationTokenEntityRepository.DeleteByVirtualQueueIdAndUserStationId(userStationId, virtualQueueId, cToken);
        }
    }
}
