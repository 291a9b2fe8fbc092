/*
 * Declares saving the daily NPL date and checking it, in two overload pairs: one pair takes no
 * parameters, the other works on a user station.
 */
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Domain.Models.Entities.PublicServer;

namespace CalleNix.Domain.Features.NPL;

public interface IDailyNplFeature
{
    #region Privates Server

    void SaveLastNplDate();

    #endregion

    #region Public Server
    /// <summary>
    /// This is the only async member; the caller passes in the repository along with the user
    /// station.
    /// </summary>
    Task SaveLastNplDate(UserStationEntity userStation, IUserStationEntityRepository repo, CancellationToken cToken);

    bool ShouldGenerateDailyNpl();

    bool ShouldGenerateDailyNpl(UserStationEntity userStation);

    #endregion
}
