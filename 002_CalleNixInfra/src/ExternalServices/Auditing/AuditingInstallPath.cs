/*
 * Records where the agent's executable lives and copies auditing settings from the registry into
 * the agent settings JSON file. SetInstallPath writes the executing assembly's directory under the
 * agent registry key only when no PathInstall value exists yet, so an existing value is never
 * overwritten. LoadAuditingInfo reads the settings file, overwrites its EnableAuditing flag and,
 * when the registry has one, its AuditingFolder, then writes the whole file back indented. Both
 * methods log and swallow any exception, so callers get no failure signal.
 */
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.WinRegistry;
using Serilog;

namespace CalleNix.Infra.ExternalServices.Auditing;

public class AuditingInstallPath : IAuditingInstallPath
{
    private readonly IRegistryHelper registryHelper;
    private readonly IFile file;
    /// <summary>
    /// Indented output keeps the rewritten settings file readable; one static instance serves every
    /// call because the options never change.
    /// </summary>
    private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions
    {
        WriteIndented = true,
    };

    public AuditingInstallPath(IRegistryHelper registryHelper, IFile file)
    {
        this.registryHelper = registryHelper;
        this.file = file;
    }

    public void SetInstallPath()
    {
        try
        {
            var pathInstall = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); 
            // An empty or whitespace directory means no location could be found; an existing
            // registry value, whatever it holds, also stops the write.
            if (string.IsNullOrWhiteSpace(pathInstall) ||
                registryHelper.GetValue(ServiceDefaults.WindowsRegAgentKey, "PathInstall", null) != null)
            {
                return;
            }

            registryHelper.SetValue(ServiceDefaults.WindowsRegAgentKey, "PathInstall",
                pathInstall);
        }
        catch (Exception e)
        {
            Log.Error("Error setting PathInstall: {0}", e.Message);
        }
    }

    public void LoadAuditingInfo()
    {
        try
        {
            var jsonContent = file.ReadAllText(ServiceDefaults.AgentSettingsJsonPath);
            
            // An empty file is left untouched rather than replaced by a document holding only the
            // auditing keys.
            if (string.IsNullOrWhiteSpace(jsonContent))
            {
                return;
            }

            var jsonNodeKvp = JsonNode.Parse(jsonContent);

            // JsonNode.Parse returns null for a literal null document; the indexer below also
            // needs an object root, otherwise the exception is caught and logged.
            if (jsonNodeKvp == null)
            {
                return;
            }
            
            var value = (string)registryHelper.GetValue(ServiceDefaults.WindowsRegAgentKey, "EnableAuditing", "false");

            // Registry values may be stored as 0 or 1, so they are mapped to words bool.TryParse
            // accepts. Example: "1" becomes "true"; an unparseable value such as "yes" leaves
            // isAuditingEnabled false.
            if (string.IsNullOrEmpty(value) || value == "0")
            {
                value = "false";
            } else if (value == "1")
            {
                value = "true";
            }

            bool.TryParse(value, out var isAuditingEnabled);
            
            jsonNodeKvp["EnableAuditing"] = isAuditingEnabled;

            var auditingFolderKvp = (string)registryHelper.GetValue(ServiceDefaults.WindowsRegAgentKey, "AuditingFolder", null);
            
            // The folder is written only for a non-empty registry value, so an AuditingFolder
            // already in the file is otherwise kept.
            if (!string.IsNullOrEmpty(auditingFolderKvp))
            {
                jsonNodeKvp[nameof(Domain.Models.Settings.AgentSettings.AuditingFolder)] = auditingFolderKvp;
            }

            var newJsonContent = jsonNodeKvp.ToJsonString(jsonOptions);
            
            file.WriteAllText(ServiceDefaults.AgentSettingsJsonPath, newJsonContent);
        }
        catch (Exception e)
        {
            Log.Error("Error loading Auditing settings: {0}", e.Message);
        }
    }
}
