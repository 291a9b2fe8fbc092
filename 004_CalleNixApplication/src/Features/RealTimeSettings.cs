/*
 * Registers change callbacks on the tool and agent settings monitors; each change rebuilds the
 * global logger and logs the new settings as JSON. An agent settings change also reruns printer
 * monitoring on a new thread, with false as its first argument. ExecuteInternalAsync only
 * registers the callbacks and completes, and they keep firing after it returns.
 */
using Microsoft.Extensions.Options;
using CalleNix.Application.Extensions;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Models.Settings;
using Serilog;
using System.Text.Json;

namespace CalleNix.Application.Features
{
    /// <summary>
    /// Checks for changes on the appsettings.json and tool-settings.json files and sets up the logger on change
    /// </summary>
    public class RealTimeSettings : TorrelioBackgroundService
    {
        private readonly IOptionsMonitor<ToolSettings> toolSettings;
        private readonly IOptionsMonitor<AgentSettings> agentSettings;
        private readonly IPrinterMonitoringFeature printerMonitoringFeature;

        public RealTimeSettings(IOptionsMonitor<ToolSettings> toolSettings,
            IOptionsMonitor<AgentSettings> agentSettings,
            IPrinterMonitoringFeature printerMonitoringFeature)
        {
            this.toolSettings = toolSettings;
            this.agentSettings = agentSettings;
            this.printerMonitoringFeature = printerMonitoringFeature;
        }

        protected override async Task ExecuteInternalAsync(CancellationToken cToken)
        {
            toolSettings.OnChange(newValue =>
            {
                // The logger is rebuilt before logging, so the change message goes out through the
                // new configuration.
                LogHelper.SetupGlobalLogger();
                Log.Information("{0} has been changed:\n{1}", ServiceDefaults.ToolSettingsJsonPath, JsonSerializer.Serialize(newValue));
            });

            agentSettings.OnChange(newValue =>
            {
                LogHelper.SetupGlobalLogger();
                Log.Information("{0} has been changed:\n{1}", ServiceDefaults.AgentSettingsJsonPath, JsonSerializer.Serialize(newValue));
                // Monitoring runs on its own thread, so the settings callback does not wait for
                // it; the token used is the one given to ExecuteInternalAsync.
                new Thread(() =>
                {
                    printerMonitoringFeature.ExecuteFeature(false, cToken);
                }).Start();
            });
        }
    }
}
