/*
 * Migrates values that a silent install left in the agent settings JSON. Secure print keys are
 * moved to the tool settings file. Each key containing "CloudReleaseQueue" has its token written
 * to its own file in a token queue folder, after which both settings files are rewritten with
 * cloud release enabled. Migrated keys are removed from the caller's node, so the caller's later
 * property pass no longer sees them. Each migration catches and logs its own errors, so a failure
 * in one does not stop the other.
 */
using CalleNix.Domain.Defaults;
using Serilog;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CalleNix.Domain.Features.Settings
{
    public static class SilentInstallSettingsLoader
    {
        private static readonly JsonSerializerOptions jsonOptions = new()
        {
            WriteIndented = true
        };

        public static void LoadSilentInstallSettings(JsonNode agentSettings)
        {
            try
            {
                LoadSilentSecurePrintSettings(agentSettings);
                LoadVirtualQueuesSettings(agentSettings);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to load silent install settings");
            }
        }

        private static void LoadSilentSecurePrintSettings(JsonNode agentSettings)
        {
            try
            {
                // If the tool settings file is missing or unreadable, the catch logs it and
                // nothing is moved from the agent node.
                var json = JsonNode.Parse(File.ReadAllText(ServiceDefaults.ToolSettingsJsonPath));
                if (json == null)
                {
                    return;
                }

                var enableSecurePrintNode = agentSettings["EnableSecurePrint"];
                var releaserAddressNode = agentSettings["ReleaserAddress"];
                var enableRetainOrPrintNode = agentSettings["EnableRetainOrPrint"];

                bool hasChanges = false;

                if (enableSecurePrintNode != null)
                {
                    // bool.TryParse ignores letter case; an unparseable value is neither moved nor
                    // removed.
                    if (bool.TryParse(enableSecurePrintNode.ToString(), out bool enableSecurePrint))
                    {
                        json["EnableSecurePrint"] = enableSecurePrint;
                        agentSettings.AsObject().Remove("EnableSecurePrint");
                        hasChanges = true;
                    }
                }

                if (releaserAddressNode != null)
                {
                    // The address is moved whatever its JSON type, stored as its text.
                    json["ReleaserAddress"] = releaserAddressNode.ToString();
                    agentSettings.AsObject().Remove("ReleaserAddress");
                    hasChanges = true;
                }

                if (enableRetainOrPrintNode != null)
                {
                    if (bool.TryParse(enableRetainOrPrintNode.ToString(), out bool enableRetainOrPrint))
                    {
                        json["EnableRetainOrPrint"] = enableRetainOrPrint;
                        agentSettings.AsObject().Remove("EnableRetainOrPrint");
                        hasChanges = true;
                    }
                }

                // The tool file is written before the agent file. If the second write fails, the
                // keys are already gone from this node but remain in the agent file on disk, so
                // they are moved again on the next load.
                if (hasChanges)
                {
                    var jsonToWrite = json.ToJsonString(jsonOptions);
                    var agentSettingsToWrite = agentSettings.ToJsonString(jsonOptions);

                    File.WriteAllText(ServiceDefaults.ToolSettingsJsonPath, jsonToWrite);
                    File.WriteAllText(ServiceDefaults.AgentSettingsJsonPath, agentSettingsToWrite);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error reading silent settings for Secure Print");
            }
        }

        private static void LoadVirtualQueuesSettings(JsonNode agentSettings)
        {
            try
            {
                Log.Debug("Parsing virtual queues tokens from silent install json");
                var tokenKeysToDelete = new List<string>();
                // Makes sure the queue folder exists before tokens are written; it is removed
                // again below if it ends up empty.
                Directory.CreateDirectory(ServiceDefaults.VirtualQueuesTokensQueue);

                // Matching is a case-sensitive substring test, so "CloudReleaseQueue1" and
                // "MyCloudReleaseQueue" both match. Keys are collected and removed after the loop,
                // so the object is not changed while the query is still enumerating it.
                foreach (var keyValue in agentSettings.AsObject().Where(kv => kv.Key.Contains("CloudReleaseQueue")))
                {
                    // A non-string value makes GetValue throw outside the inner try, which ends
                    // the whole token pass in the outer catch.
                    string? token = keyValue.Value?.GetValue<string>();

                    if (!string.IsNullOrWhiteSpace(token))
                    {
                        try
                        {
                            // Each token gets its own file named by a new GUID, so tokens from
                            // several keys do not overwrite each other.
                            File.WriteAllText(Path.Combine(ServiceDefaults.VirtualQueuesTokensQueue, Guid.NewGuid().ToString()), token);
                            // A key is marked for removal only once its token file is written, so
                            // a token that failed to save stays in the settings.
                            tokenKeysToDelete.Add(keyValue.Key);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Failed to parse token");
                        }
                    }
                }

                foreach (var key in tokenKeysToDelete)
                {
                    agentSettings.AsObject().Remove(key);
                }

                if (tokenKeysToDelete.Count > 0)
                {
                    RewriteAgentSettingsWithCloudRelease(agentSettings);
                    RewriteToolSettingsWithCloudRelease();
                }

                // Tokens left in the folder from earlier loads keep it in place; only an empty
                // folder is deleted.
                if (Directory.GetFiles(ServiceDefaults.VirtualQueuesTokensQueue).Length == 0)
                {
                    Directory.Delete(ServiceDefaults.VirtualQueuesTokensQueue);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error parsing virtual queues tokens from silent install json");
            }
        }

        private static void RewriteAgentSettingsWithCloudRelease(JsonNode agentSettings)
        {
            try
            {
                // The caller reads properties from this same node afterwards, so a matching
                // AllowCloudBasedRelease property is set in the same load.
                agentSettings["AllowCloudBasedRelease"] = true;
                string json = agentSettings.ToJsonString(jsonOptions);
                File.WriteAllText(ServiceDefaults.AgentSettingsJsonPath, json);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to update settings.json with cloud based release settings");
            }
        }

        private static void RewriteToolSettingsWithCloudRelease()
        {
            try
            {
                // Re-reads the tool file from disk, so it includes any secure print values written
                // earlier in this load.
                var toolSettings = JsonNode.Parse(File.ReadAllText(ServiceDefaults.ToolSettingsJsonPath));
                if (toolSettings == null)
                {
                    return;
                }

                toolSettings["EnableCloudBasedRelease"] = true;
                string toolJson = toolSettings.ToJsonString(jsonOptions);
                File.WriteAllText(ServiceDefaults.ToolSettingsJsonPath, toolJson);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to update tool-settings.json with cloud based release settings");
            }
        }
    }
}
