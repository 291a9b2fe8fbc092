/*
 * Persists virtual queues in the public server database by Guid id. Add and Update each handle a
 * single entity, save at once and throw when no row is written. Delete and UpdateOrphanedStatus
 * run set-based statements in the database without loading the entity.
 */
using Microsoft.EntityFrameworkCore;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models.Entities.PublicServer;
using CalleNix.Infra.Commons;

namespace CalleNix.Infra.Database.Repositories.PublicServer
{
    public class VirtualQueueEntityRepository : IVirtualQueueEntityRepository
    {
        private readonly PublicServerDbContext context;

        public VirtualQueueEntityRepository(PublicServerDbContext context)
        {
            this.context = context;
        }

        public async Task Add(VirtualQueueEntity virtualQueueEntity, CancellationToken cToken)
        {
            await context.VirtualQueues.AddAsync(virtualQueueEntity, cToken);
            if (await context.SaveChangesAsync(cToken) == 0)
                throw new DatabaseOperationException("Failed to add virtual queue entity into the database.");
        }

        public async Task Update(VirtualQueueEntity virtualQueueEntity, CancellationToken cToken)
        {
            context.VirtualQueues.Update(virtualQueueEntity);
            if (await context.SaveChangesAsync(cToken) == 0)
                throw new DatabaseOperationException("Failed to update virtual queue entity into the database.");
        }

        public async Task Delete(Guid id, CancellationToken cToken) =>
            await context.VirtualQueues.Where(x => x.Id == id).ExecuteDeleteAsync(cToken);

        /// <summary>
        /// Checks for an exact name match without materializing an entity; the comparison runs in
        /// the database, so its collation decides case sensitivity.
        /// </summary>
        public async Task<bool> ExistsAsNoTracking(string virtualQueueName, CancellationToken cToken) =>
            await context.VirtualQueues.AsNoTracking().AnyAsync(x => x.VirtualQueueName == virtualQueueName, cToken);

        public async Task<List<VirtualQueueEntity>> GetAll(CancellationToken cToken) =>
            await context.VirtualQueues.ToListAsync(cToken);

        /// <summary>
        /// Returns null when the id is absent.
        /// </summary>
        public async Task<VirtualQueueEntity> GetById(Guid id, CancellationToken cToken) =>
            await context.VirtualQueues.FindAsync([id], cToken);

        /// <summary>
        /// Writes only the Orphaned column. A tracked instance of the same queue keeps its old
        /// value in memory, and an unknown id updates nothing and raises no error.
        /// </summary>
        public async Task UpdateOrphanedStatus(Guid id, bool orphaned, CancellationToken cToken) =>
            await context.VirtualQueues.Where(x => x.Id == id).ExecuteUpdateAsync(x => x.SetProperty(p => p.Orphaned, orphaned), cToken);
    }
}
