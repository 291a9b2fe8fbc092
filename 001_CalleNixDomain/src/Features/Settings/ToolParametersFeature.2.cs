/*
 * Writes tool parameters into the agent settings JSON file as top-level string properties,
 * replacing any existing values with the same name. Nothing happens when the list is empty or the
 * file is missing. Parse, write and null-content errors are logged and not rethrown.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models.Settings.Host;
using Serilog;

namespace CalleNix.Domain.Features.Settings;

public class ToolParametersFeature(IFile file, IFileSystem fileSystem) : IToolParametersFeature
{
    public void ExecuteFeature(List<Parameter> parameters)
    {
        if (parameters.Count == 0 || !fileSystem.FileExists(ServiceDefaults.AgentSettingsJsonPath))
        {
            return;
        }

        try
        {
            JsonNode? content = JsonNode.Parse(file.ReadAllText(ServiceDefaults.AgentSettingsJsonPath));
            if (content == null)
            {
                throw new TimeUpdateException("AgentSettings json is null");
            }

            foreach (Parameter par in parameters)
            {
                // Null parameters, and those with a blank name or value, are skipped, so a
                // parameter can never clear a setting.
                if (par != null && !string.IsNullOrWhiteSpace(par.Name) && !string.IsNullOrWhiteSpace(par.Value))
                {
                    content[par.Name] = par.Value;
                }
            }

            string payload = content.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
            file.WriteAllText(ServiceDefaults.AgentSettingsJsonPath, payload);
        }
        catch (Exception e)
        {
            Log.Error("Error processing ToolParameters: {0}", e.Message);
        }
    }
}
