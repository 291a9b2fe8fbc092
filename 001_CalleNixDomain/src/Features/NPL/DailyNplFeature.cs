/*
 * Decides whether a daily NPL is due by comparing the current UTC time with a timestamp stored in
 * a file, and rewrites that file on request. PrintLogFeature calls ShouldGenerateDailyNpl before
 * building a log and SaveLastNplDate after writing one.
 */
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models.Settings;
using Serilog;
using System;
using System.Globalization;

namespace CalleNix.Domain.Features.NPL
{
    public class DailyNplFeature : IDailyNplFeature
    {
        private readonly IFileSystem fs;
        private readonly IFile file;
        private readonly IOptionsMonitor<AgentSettings> agentSettings;

        public DailyNplFeature(IFileSystem fs, IFile file, IOptionsMonitor<AgentSettings> agentSettings)
        {
            this.fs = fs;
            this.file = file;
            this.agentSettings = agentSettings;
        }

        public bool ShouldGenerateDailyNpl()
        {
            // The setting is read through the options monitor on every call, so a change applies
            // to the next check.
            if (agentSettings.CurrentValue.DisableDailyNpl)
            {
                return false;
            }

            var lastDate = GetLastNplDate();

            // With no saved date, DateTime.MinValue makes the difference enormous, so a daily log
            // is due at once.
            return DateTime.UtcNow.Subtract(lastDate).TotalHours >= 24;
        }

        private DateTime GetLastNplDate()
        {
            try
            {
                if (!fs.FileExists(ServiceDefaults.LastNplFilePath))
                {
                    return DateTime.MinValue;
                }

                var lastDataStr = file.ReadAllText(ServiceDefaults.LastNplFilePath);

                if (DateTime.TryParse(lastDataStr, CultureInfo.InvariantCulture, out DateTime lastDate))
                {
                    return lastDate;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error getting last NPL date");
            }

            // A missing file, unparsable text and a read error all end here with MinValue, so each
            // of them makes a daily log due.
            return DateTime.MinValue;
        }

        public void SaveLastNplDate()
        {
            try
            {
                // Written with the invariant culture so that the invariant TryParse in
                // GetLastNplDate reads it back in the same format.
                var currentDate = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);

                file.WriteAllText(ServiceDefaults.LastNplFilePath, currentDate);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error saving last NPL date:");
            }
        }
    }
}
