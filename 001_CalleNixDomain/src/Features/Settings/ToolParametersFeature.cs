/*
 * Writes name/value parameters into the agent settings JSON file as top-level properties, then
 * saves the file back indented. An empty list or a missing file does nothing, and any failure is
 * logged instead of thrown.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models.Settings.Host;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using Serilog;

namespace CalleNix.Domain.Features.Settings
{
    public class ToolParametersFeature : IToolParametersFeature
    {
        private readonly IFile file;
        private readonly IFileSystem fileSystem;

        public ToolParametersFeature(IFile file, IFileSystem fileSystem)
        {
            this.file = file;
            this.fileSystem = fileSystem;
        }

        public void ExecuteFeature(List<Parameter> parameters)
        {
            if (parameters.Count == 0 || !fileSystem.FileExists(ServiceDefaults.AgentSettingsJsonPath))
                return;

            try
            {
                var jsonSettings = JsonNode.Parse(file.ReadAllText(ServiceDefaults.AgentSettingsJsonPath));
                // Parse returns null for the JSON literal null; throwing here sends that case to
                // the same catch, so the file is not rewritten.
                if (jsonSettings == null)
                    throw new TimeUpdateException("AgentSettings json is null");

                foreach (var param in parameters)
                {
                    if (param != null && !string.IsNullOrWhiteSpace(param.Name) && !string.IsNullOrWhiteSpace(param.Value))
                    {
                        // Existing keys are replaced and new ones added; each value is stored as a
                        // JSON string, so "5" is written as "5", not 5.
                        jsonSettings[param.Name] = param.Value;
                    }
                }
                var content = jsonSettings.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
                file.WriteAllText(ServiceDefaults.AgentSettingsJsonPath, content);
            }
            catch (Exception e)
            {
                Log.Error("Error processing ToolParameters: {0}", e.Message);
            }
        }
    }
}
