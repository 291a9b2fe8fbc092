using System;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using Serilog;

namespace CalleNix.Domain.Features.Settings;

/// <summary>
/// Decides whether advanced printing features are disabled for a printer. A date stored in a file
/// forces them disabled for 30 days; otherwise the per-printer setting applies, with the agent
/// setting as fallback. A per-instance lock serializes reads and writes of that file.
/// </summary>
public class DisableAdvancedSettingsFeature(IOptionsMonitor<AgentSettings> agentSettings, IFileSystem fs, IFile file) : IDisableAdvancedSettingsFeature {
    private readonly object mutex = new();

    public bool IsEnabled(PrinterInfo printerInfo) {
        var lastEcado = GetLastEcoTonerDate();
        // MinValue, returned when no usable date exists, makes the difference far larger than 30
        // days, so the check falls through. A date saved 29 days ago returns true.
        if (DateTime.Now.Subtract(lastEcado).TotalDays < 30) {
            return true;
        }

        // A null per-printer value falls back to the agent-wide setting.
        return printerInfo.DisableAdvancedPrintingFeatures ?? agentSettings.CurrentValue.DisableAdvancedPrintingFeatures;
    }

    private DateTime GetLastEcoTonerDate() {
        try {
            if (!fs.FileExists(ServiceDefaults.LastEcoTonerFilePath)) {
                return DateTime.MinValue;
            }

            string contents;
            lock (mutex) {
                contents = file.ReadAllText(ServiceDefaults.LastEcoTonerFilePath);
            }

            // The date is written with the current culture's default format and parsed with
            // TryParse. Unparsable contents give MinValue.
            if (DateTime.TryParse(contents, out var d)) {
                return d;
            }
        }catch(Exception e) {
            Log.Error("Error getting last EcoToner date: {0}", e);
        }

        return DateTime.MinValue;
    }
    
    public void SaveLastEcoTonerDate() {
        try {
            var contents = DateTime.Now.ToString();
            lock (mutex) {
                file.WriteAllText(ServiceDefaults.LastEcoTonerFilePath, contents);    
            }
        }catch(Exception e) {
            Log.Error("Error saving last EcoToner date: {0}", e);
        }
    }
}
