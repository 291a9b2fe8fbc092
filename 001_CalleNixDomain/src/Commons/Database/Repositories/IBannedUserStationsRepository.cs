/*
 * Persistence contract for banned user station records. Lookup and deletion both use the station's
 * strong name as a GUID, and GetByStrongName may return null.
 */
namespace CalleNix.Domain.Commons.Database.Repositories;

using System.Threading.Tasks;
using System.Threading;
using CalleNix.Domain.Models.Entities.PublicServer;

public interface IBannedUserStationsRepository
{
    Task Add(BannedUserStationEntity bannedUserStationEntity, CancellationToken cToken);
    Task Update(BannedUserStationEntity bannedUserStationEntity, CancellationToken cToken);
    Task Delete(Guid strongName, CancellationToken cToken);
    Task<BannedUserStationEntity?> GetByStrongName(Guid strongName, CancellationToken cToken);
    Task<List<BannedUserStationEntity>> GetAll(CancellationToken cToken);
}
