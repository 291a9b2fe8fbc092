/*
 * Stores control settings as indented JSON at a fixed path and reads them back. Reads fall back to
 * a new default instance when the file is missing, cannot be read, fails to deserialize or
 * deserializes to null, and read errors are logged rather than thrown. Exceptions from the write
 * in UpdateCache reach the caller.
 */
namespace CalleNix.Domain.Features.Settings;

using System;
using System.Text.Json;
using Commons;
using Defaults;
using Models.Settings.Host;
using Serilog;

public class ControlSettingsCache(IFile file, IFileSystem fileSystem) : IControlSettingsCache
{
    public ControlSettings GetCache()
    {
        try
        {
            if (fileSystem.FileExists(ServiceDefaults.ControlSettingsPath))
            {
                var tempCS = JsonSerializer.Deserialize<ControlSettings>(file.ReadAllText(ServiceDefaults.ControlSettingsPath));

                if (tempCS != null) return tempCS;
            }
        }
        catch (Exception ex)
        {
            Log.Error("Failed to get cached Control Settings: {0}", ex);
        }

        Log.Warning("There is no Control Settings cache available. We will be using the default values");

        return new ControlSettings();
    }

    public void UpdateCache(ControlSettings cs)
    {
        // A null argument leaves the existing cache file untouched.
        if (cs == null) return;

        Log.Debug("Saving the latest control settings to {0}", ServiceDefaults.ControlSettingsPath);

        var fileData = JsonSerializer.Serialize(cs, jsonOpts);

        file.WriteAllText(ServiceDefaults.ControlSettingsPath, fileData);
    }

    private static readonly JsonSerializerOptions jsonOpts = new() { WriteIndented = true };
}
