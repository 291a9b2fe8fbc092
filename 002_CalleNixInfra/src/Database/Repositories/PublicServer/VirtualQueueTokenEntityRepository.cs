/*
 * Persists virtual queue tokens in the public server database through Entity Framework Core. Add
 * and Update save at once and throw DatabaseOperationException when no row is written. The delete
 * methods run directly in the database without loading entities, and the reads return tracked
 * entities.
 */
using Microsoft.EntityFrameworkCore;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models.Entities.PublicServer;
using CalleNix.Infra.Commons;

namespace CalleNix.Infra.Database.Repositories.PublicServer
{
    public class VirtualQueueTokenEntityRepository : IVirtualQueueTokenEntityRepository
    {
        private readonly PublicServerDbContext context;

        public VirtualQueueTokenEntityRepository(PublicServerDbContext context)
        {
            this.context = context;
        }

        public async Task Add(VirtualQueueTokenEntity tokenEntity, CancellationToken cToken)
        {
            await context.VirtualQueueTokens.AddAsync(tokenEntity, cToken);

            if (await context.SaveChangesAsync(cToken) == 0)
            {
                throw new DatabaseOperationException("Failed to add token entity into the database.");
            }
        }

        public async Task Update(VirtualQueueTokenEntity tokenEntity, CancellationToken cToken)
        {
            context.VirtualQueueTokens.Update(tokenEntity);

            if (await context.SaveChangesAsync(cToken) == 0)
            {
                throw new DatabaseOperationException("Failed to update token entity into the database.");
            }
        }

        public async Task Delete(Guid id, CancellationToken cToken)
        {
            // Deletes by key without loading; an unknown id removes nothing and raises no error.
            await context.VirtualQueueTokens
                .Where(x => x.Id == id)
                .ExecuteDeleteAsync(cToken);
        }

        public async Task<List<VirtualQueueTokenEntity>> GetAll(CancellationToken cToken)
        {
            return await context.VirtualQueueTokens.ToListAsync(cToken);
        }

        public async Task<VirtualQueueTokenEntity> GetById(Guid id, CancellationToken cToken)
        {
            // Returns an already tracked entity if there is one, otherwise queries; null when no
            // row has this id.
            return await context.VirtualQueueTokens.FindAsync([id], cToken);
        }

        public async Task<List<VirtualQueueTokenEntity>> GetAllByVirtualQueue(Guid virtualQueueId, CancellationToken cToken)
        {
            // Yields an empty list, not null, when the queue has no tokens.
            return await context.VirtualQueueTokens
                .Where(t => t.VirtualQueueId == virtualQueueId)
                .ToListAsync(cToken);
        }

        public async Task DeleteByVirtualQueueId(Guid id, CancellationToken cToken)
        {
            // Removes every token of the given queue in one statement; ClientCascade plays no
            // part, since it acts only on deletes made through the context.
            await context.VirtualQueueTokens
                .Where(x => x.VirtualQueueId == id)
                .ExecuteDeleteAsync(cToken);
        }
    }
}
