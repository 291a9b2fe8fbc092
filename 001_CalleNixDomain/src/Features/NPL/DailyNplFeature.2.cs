/*
 * Decides whether a daily print log is due and records when one was produced, either in a local
 * file for this machine or in the LastNpl field of a user station entity. A log is due once 24
 * hours have passed since the stored time, unless the DisableDailyNpl setting is on.
 * PrintLogFeature uses the file-based pair: it asks ShouldGenerateDailyNpl before creating a log
 * and calls SaveLastNplDate only after one was written.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models.Entities.PublicServer;
using CalleNix.Domain.Models.Settings;
using Serilog;

namespace CalleNix.Domain.Features.NPL;

public class DailyNplFeature(
    IFileSystem fs,
    IFile file,
    IOptionsMonitor<AgentSettings> agentSettings) : IDailyNplFeature
{
    private readonly TimeSpan dailyNplTime = TimeSpan.FromHours(24);

    /// <summary>
    /// Checks if the Daily NPL should be sent
    /// </summary>
    /// <returns>True if the last Daily NPL creation was done an day ago</returns>
    public bool ShouldGenerateDailyNpl()
    {
        if (agentSettings.CurrentValue.DisableDailyNpl)
            return false;

        var lastNplDate = GetLastNplDate();
        // A missing, unreadable or unparsable file yields DateTime.MinValue, so the difference is
        // huge and a daily log is due.
        return DateTime.UtcNow.Subtract(lastNplDate) >= dailyNplTime;
    }

    public bool ShouldGenerateDailyNpl(UserStationEntity userStation)
    {
        if (agentSettings.CurrentValue.DisableDailyNpl)
            return false;

        return DateTime.UtcNow.Subtract(userStation.LastNpl) >= dailyNplTime;
    } 

    public void SaveLastNplDate()
    {
        try
        {
            // Written with the invariant culture so that GetLastNplDate, which parses with the
            // same culture, can read it back.
            var lastNpl = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
            file.WriteAllText(ServiceDefaults.LastNplFilePath, lastNpl);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error saving last NPL date:");
        }
    }

    public async Task SaveLastNplDate(UserStationEntity userStation, IUserStationEntityRepository repo, CancellationToken cToken)
    {
        try
        {
            // The in-memory entity keeps the new time even if the repository update fails, since
            // that error is only logged.
            userStation.LastNpl = DateTime.UtcNow;
            await repo.Update(userStation, cToken);
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to update last npl date for the user station {0}", userStation.Id);
        }
    }

    private DateTime GetLastNplDate()
    {
        try
        {
            if (!fs.FileExists(ServiceDefaults.LastNplFilePath))
            {
                return DateTime.MinValue;
            }

            var lastNplText = file.ReadAllText(ServiceDefaults.LastNplFilePath);
            var result = DateTime.TryParse(lastNplText, CultureInfo.InvariantCulture, out var returnValue);
            if (result)
            {
                return returnValue;
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Error getting last NPL date");
        }

        return DateTime.MinValue;
    }
}
