/*
 * Hooks change listeners onto the tool, agent and database settings monitors. On each change the
 * global logger is rebuilt and the change is logged: tool and agent settings are written out as
 * indented JSON, while database settings are only named by their file path. ExecuteInternalAsync
 * awaits nothing, so it completes as soon as the three listeners are registered. The registrations
 * are not disposed here, so they keep firing afterwards.
 */
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Models.Settings;
using Serilog;

namespace CalleNix.Application.BackgroundServices
{
    public class RealTimeSettingsService : TorrelioBackgroundService
    {
        private readonly IOptionsMonitor<ToolSettings> toolSettings;
        private readonly IOptionsMonitor<AgentSettings> agentSettings;
        private readonly IOptionsMonitor<DatabaseSettings> databaseSettings;

        public RealTimeSettingsService(IOptionsMonitor<ToolSettings> toolSettings, IOptionsMonitor<AgentSettings> agentSettings, IOptionsMonitor<DatabaseSettings> databaseSettings)
        {
            this.toolSettings = toolSettings;
            this.agentSettings = agentSettings;
            this.databaseSettings = databaseSettings;
        }

        protected override async Task ExecuteInternalAsync(CancellationToken cToken)
        {
            //Only updates the loggers after change.
            toolSettings.OnChange(newValue =>
            {
                // The logger is rebuilt before logging so that the message below goes through the
                // new configuration.
                LogHelper.SetupGlobalLogger();
                var jsonSerializerOptions = new JsonSerializerOptions() { WriteIndented = true };
                Log.Information("{0} has been changed:\n{1}", ServiceDefaults.ToolSettingsJsonPath, JsonSerializer.Serialize(newValue, jsonSerializerOptions));
            });
            
            agentSettings.OnChange(newValue =>
            {
                LogHelper.SetupGlobalLogger();
                var jsonSerializerOptions = new JsonSerializerOptions() { WriteIndented = true };
                Log.Information("{0} has been changed:\n{1}", ServiceDefaults.AgentSettingsJsonPath, JsonSerializer.Serialize(newValue, jsonSerializerOptions));
            });

            databaseSettings.OnChange(newValue =>
            {
                LogHelper.SetupGlobalLogger();
                // Only the path is logged; the database settings values are not serialized.
                Log.Information("{0} has been changed.", ServiceDefaults.DatabaseSettingsJsonPath);
            });
        }
    }
}
