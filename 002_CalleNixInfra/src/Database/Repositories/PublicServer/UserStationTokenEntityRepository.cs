/*
 * Manages tokens that link a user station to a virtual queue in the public server database. Tokens
 * are added one at a time and saved at once. Removal and lookup work on sets filtered by station
 * id, virtual queue id or both, and deletes run directly in the database.
 */
using Microsoft.EntityFrameworkCore;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models.Entities.PublicServer;
using CalleNix.Infra.Commons;

namespace CalleNix.Infra.Database.Repositories.PublicServer
{
    public class UserStationTokenEntityRepository : IUserStationTokenEntityRepository
    {
        private readonly PublicServerDbContext context;

        public UserStationTokenEntityRepository(PublicServerDbContext context)
        {
            this.context = context;
        }

        public async Task Add(UserStationTokenEntity entity, CancellationToken cToken)
        {
            await context.UserStationTokens.AddAsync(entity, cToken);

            if (await context.SaveChangesAsync(cToken) == 0)
                throw new DatabaseOperationException("Failed to add user station token entity into the database.");
        }

        /// <summary>
        /// Each delete removes every matching token in one statement and succeeds when none match;
        /// tokens the context already tracks stay tracked.
        /// </summary>
        public async Task DeleteByVirtualQueueId(Guid id, CancellationToken cToken) =>
            await context.UserStationTokens.Where(x => x.VirtualQueueId == id).ExecuteDeleteAsync(cToken);

        public async Task DeleteByUserStationId(Guid id, CancellationToken cToken) =>
            await context.UserStationTokens.Where(x => x.UserStationId == id).ExecuteDeleteAsync(cToken);

        /// <summary>
        /// Takes the station id first, which is the reverse of the order in the method name;
        /// GetAllByVirtualQueueIdAndUserStationId uses the same order, so callers must pass
        /// arguments accordingly.
        /// </summary>
        public async Task DeleteByVirtualQueueIdAndUserStationId(Guid userStationId, Guid virtualQueueId, CancellationToken cToken) =>
            await context.UserStationTokens.Where(x => x.UserStationId == userStationId && x.VirtualQueueId == virtualQueueId).ExecuteDeleteAsync(cToken);

        /// <summary>
        /// These queries return an empty list, not null, when no token matches.
        /// </summary>
        public async Task<List<UserStationTokenEntity>> GetAllByVirtualQueueId(Guid virtualQueueId, CancellationToken cToken) =>
            await context.UserStationTokens.Where(u => u.VirtualQueueId == virtualQueueId).ToListAsync(cToken);

        public async Task<List<UserStationTokenEntity>> GetAllByVirtualQueueIdAndUserStationId(Guid userStationId, Guid virtualQueueId, CancellationToken cToken) =>
            await context.UserStationTokens.Where(t => t.UserStationId == userStationId && t.VirtualQueueId == virtualQueueId).ToListAsync(cToken);

        public async Task<List<UserStationTokenEntity>> GetAllByUserStationId(Guid userStationId, CancellationToken cToken) =>
            await context.UserStationTokens.Where(t => t.UserStationId == userStationId).ToListAsync(cToken);
    }
}
