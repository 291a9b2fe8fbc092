/*
 * Keeps mapped queues in a JSON file at ServiceDefaults.MappedQueuesPath, with an in-memory
 * dictionary keyed by entity Name as the working copy. The constructor writes an empty JSON object
 * when the file is missing and then loads it. Reads are served from memory only. Writes serialize
 * a changed copy to disk first and then change memory, all under a lock on the dictionary, so file
 * and memory match for edits made through this instance.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models.Entities.PublicServer;
using System.Text.Json;

namespace CalleNix.Infra.Database.Repositories.PublicServer
{
    public class MappedQueuesRepository : IMappedQueuesRepository
    {
        private readonly IFileSystem fs;
        private readonly IFile file;
        private readonly Dictionary<string, MappedQueueEntity> entities;

        public MappedQueuesRepository(IFileSystem fs, IFile file)
        {
            this.fs = fs;
            this.file = file;
            CreateJsonIfNotExists();
            this.entities = GetAllFromFile();
        }

        public Task<List<MappedQueueEntity>> GetAll(CancellationToken cToken)
        {
            lock (entities)
            {
                return Task.FromResult(
                    entities.Values.ToList()
                );
            }
        }

        public Task AddOrUpdate(MappedQueueEntity entity, CancellationToken cToken)
        {
            lock (entities)
            {
                // Writing from a copy means that if WriteAllText throws, memory still matches the
                // file; an existing Name is overwritten rather than added twice.
                var entitiesDict = new Dictionary<string, MappedQueueEntity>(entities) { [entity.Name] = entity };
                var json = JsonSerializer.Serialize(entitiesDict);

                file.WriteAllText(ServiceDefaults.MappedQueuesPath, json);
                entities[entity.Name] = entity;
            }

            return Task.CompletedTask;
        }

        public Task Remove(string name, CancellationToken cToken)
        {
            lock (entities)
            {
                var entitiesDict = new Dictionary<string, MappedQueueEntity>(entities);
                // An unknown name returns without touching the file or memory.
                if (!entitiesDict.Remove(name))
                    return Task.CompletedTask;

                var json = JsonSerializer.Serialize(entitiesDict);

                file.WriteAllText(ServiceDefaults.MappedQueuesPath, json);
                entities.Remove(name);
            }

            return Task.CompletedTask;
        }

        internal Dictionary<string, MappedQueueEntity> GetAllFromFile()
        {
            var jsonMappedQueues = file.ReadAllText(ServiceDefaults.MappedQueuesPath);
            return JsonSerializer.Deserialize<Dictionary<string, MappedQueueEntity>>(jsonMappedQueues);
        }

        internal void CreateJsonIfNotExists()
        {
            if (!fs.FileExists(ServiceDefaults.MappedQueuesPath))
                file.WriteAllText(ServiceDefaults.MappedQueuesPath, "{}");
        }

        public Task<MappedQueueEntity> GetByVirtualQueueId(Guid id, CancellationToken cToken)
        {
            lock (entities)
            {
                // When nothing matches, FirstOrDefault yields a default pair whose Value is null,
                // so the method returns null.
                var entity = entities.FirstOrDefault(e => e.Value.VirtualQueueId == id).Value;

                return Task.FromResult(entity);
            }
        }

        public Task<MappedQueueEntity> GetByPrintQueue(string printQueueName, CancellationToken cToken)
        {
            lock (entities)
            {
                // Print queue names are compared ignoring case; if several entries match, the
                // first in dictionary enumeration order is returned.
                var entity = entities.FirstOrDefault(e => e.Value.PrintQueue.Equals(printQueueName, StringComparison.InvariantCultureIgnoreCase)).Value;

                return Task.FromResult(entity);
            }
        }
    }
}
