/*
 * Stores and reads banned user stations in the public server database, keyed by a Guid strong
 * name. Add and Update stage the change and save it at once, while Delete runs a set-based
 * statement that bypasses the change tracker.
 */
using Microsoft.EntityFrameworkCore;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models.Entities.PublicServer;
using CalleNix.Infra.Commons;

namespace CalleNix.Infra.Database.Repositories.PublicServer
{
    public class BannedUserStationsRepository : IBannedUserStationsRepository
    {
        private readonly PublicServerDbContext context;

        public BannedUserStationsRepository(PublicServerDbContext context)
        {
            this.context = context;
        }

        public async Task Add(BannedUserStationEntity bannedUserStationEntity, CancellationToken cToken)
        {
            await context.BannedUserStations.AddAsync(bannedUserStationEntity, cToken);
            // SaveChangesAsync returns the number of rows written, so zero means nothing reached
            // the database and is raised as a DatabaseOperationException.
            if (await context.SaveChangesAsync(cToken) == 0)
                throw new DatabaseOperationException("Failed to add banned user station entity into the database.");
        }

        public async Task Update(BannedUserStationEntity bannedUserStationEntity, CancellationToken cToken)
        {
            context.BannedUserStations.Update(bannedUserStationEntity);
            if (await context.SaveChangesAsync(cToken) == 0)
                throw new DatabaseOperationException("Failed to add banned user station entity into the database.");
        }

        /// <summary>
        /// ExecuteDeleteAsync runs at once without SaveChanges and does not throw when no row
        /// matches; an instance the context already tracks stays tracked.
        /// </summary>
        public async Task Delete(Guid strongName, CancellationToken cToken) =>
            await context.BannedUserStations.Where(x => x.StrongName == strongName).ExecuteDeleteAsync(cToken);

        /// <summary>
        /// FindAsync checks tracked entities before querying and returns null when the key is
        /// absent.
        /// </summary>
        public async Task<BannedUserStationEntity> GetByStrongName(Guid strongName, CancellationToken cToken) =>
            await context.BannedUserStations.FindAsync([strongName], cToken);

        public async Task<List<BannedUserStationEntity>> GetAll(CancellationToken cToken) =>
               await context.BannedUserStations.ToListAsync(cToken);
    }
}
