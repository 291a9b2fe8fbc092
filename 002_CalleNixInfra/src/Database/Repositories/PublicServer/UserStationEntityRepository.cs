/*
 * Reads and writes user stations in the public server database by Guid id. Add and Update save at
 * once and raise a DatabaseOperationException when no row is written, while Delete issues a direct
 * delete statement.
 */
using Microsoft.EntityFrameworkCore;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models.Entities.PublicServer;
using CalleNix.Infra.Commons;

namespace CalleNix.Infra.Database.Repositories.PublicServer
{
    public class UserStationEntityRepository : IUserStationEntityRepository
    {
        private readonly PublicServerDbContext context;

        public UserStationEntityRepository(PublicServerDbContext context)
        {
            this.context = context;
        }

        public async Task Add(UserStationEntity userStationEntity, CancellationToken cToken)
        {
            await context.UserStations.AddAsync(userStationEntity, cToken);

            if (await context.SaveChangesAsync(cToken) == 0)
                throw new DatabaseOperationException("Failed to add user station entity into the database.");
        }

        public async Task Update(UserStationEntity userStationEntity, CancellationToken cToken)
        {
            // Update marks every property as modified, so all columns are written; an id missing
            // from the table makes SaveChanges throw a concurrency exception rather than return
            // zero.
            context.UserStations.Update(userStationEntity);

            if (await context.SaveChangesAsync(cToken) == 0)
                throw new DatabaseOperationException("Failed to add user station entity into the database.");
        }

        /// <summary>
        /// Completes without error when no station has the id.
        /// </summary>
        public async Task Delete(Guid id, CancellationToken cToken) =>
            await context.UserStations.Where(x => x.Id == id).ExecuteDeleteAsync(cToken);

        public async Task<List<UserStationEntity>> GetAll(CancellationToken cToken) =>
            await context.UserStations.ToListAsync(cToken);

        /// <summary>
        /// Returns null when no station has the id.
        /// </summary>
        public async Task<UserStationEntity> GetById(Guid id, CancellationToken cToken) =>
            await context.UserStations.FindAsync([id], cToken);
    }
}
