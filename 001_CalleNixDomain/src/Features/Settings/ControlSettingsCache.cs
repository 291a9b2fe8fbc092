/*
 * Keeps the last known control settings as an indented JSON file at a fixed path. GetCache returns
 * defaults rather than throwing when the file is missing, unreadable or deserializes to null.
 * UpdateCache overwrites the file with the given settings.
 */
using System;
using System.Text.Json;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models.Settings.Host;
using Serilog;

namespace CalleNix.Domain.Features.Settings; 

public class ControlSettingsCache(IFile file, IFileSystem fileSystem) : IControlSettingsCache {
    private static readonly JsonSerializerOptions jsonOpts = new() {
        WriteIndented = true
    };
    
    public ControlSettings GetCache() {
        // Read and parse errors are caught and logged. They fall through to the same default
        // return as a missing file.
        try {
            // if cache exist and has settings
            if (fileSystem.FileExists(ServiceDefaults.ControlSettingsPath)) {
                var contents = file.ReadAllText(ServiceDefaults.ControlSettingsPath);
                var t = JsonSerializer.Deserialize<ControlSettings>(contents);
                if (t != null) {
                    return t;
                }                
            }
        } catch (Exception e) {
            Log.Error("Failed to get cached Control Settings: {0}", e);
        }
        
        // we don't have a settings cached...
        Log.Warning("There is no Control Settings cache available. We will be using the default values");
        return new ControlSettings();        
    }

    public void UpdateCache(ControlSettings cs) {
        // A null argument is ignored, so the file on disk keeps its previous contents.
        if (cs == null) {
            return;
        }

        Log.Debug("Saving the latest control settings to {0}", ServiceDefaults.ControlSettingsPath);
        var contents = JsonSerializer.Serialize(cs, jsonOpts);
        file.WriteAllText(ServiceDefaults.ControlSettingsPath, contents);
    }
}
