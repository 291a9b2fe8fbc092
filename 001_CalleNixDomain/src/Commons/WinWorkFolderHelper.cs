/*
 * Finds the Windows work folder once, the first time WinWorkfolder is read. It takes the
 * Workfolder field from the agent settings JSON and falls back to the system-profile Roaming
 * folder. The result is cached for the life of the process, so later edits to the file are not
 * picked up by this property.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using CalleNix.Domain.Defaults;

namespace CalleNix.Domain.Commons;

public static class WinWorkFolderHelper
{
    private static string LoadWorkFolder()
    {
        // If the settings file is missing, unreadable or malformed, or the platform is not
        // Windows, the default folder is used.
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ||
            !File.Exists(ServiceDefaults.AgentSettingsJsonPath))
            return @"C:\Windows\System32\config\systemprofile\AppData\Roaming\torrelio-print-agent";

        try
        {
            var agentSettingsJson = File.ReadAllText(ServiceDefaults.AgentSettingsJsonPath);
            var node = JsonNode.Parse(agentSettingsJson);
            // A missing key or a JSON null gives null here, so the default folder is returned.
            return node?["Workfolder"]?.ToString() ??
                   @"C:\Windows\System32\config\systemprofile\AppData\Roaming\torrelio-print-agent";
        }
        catch (Exception)
        {
            return @"C:\Windows\System32\config\systemprofile\AppData\Roaming\torrelio-print-agent";
        }
    }

    public static string WinWorkfolder { get; } = LoadWorkFolder();
}
