/*
 * Persistence contract for user station records keyed by GUID id: add, update, delete by id, list
 * all, and a lookup by id that may return null.
 */
namespace CalleNix.Domain.Commons.Database.Repositories;

using CalleNix.Domain.Models.Entities.PublicServer;
using System.Threading;

public interface IUserStationEntityRepository
{
    Task Add(UserStationEntity userStationEntity, CancellationToken cToken);
    Task Update(UserStationEntity userStationEntity, CancellationToken cToken);
    Task Delete(Guid id, CancellationToken cToken);
    Task<List<UserStationEntity>> GetAll(CancellationToken cToken);
    Task<UserStationEntity?> GetById(Guid id, CancellationToken cToken);
}
