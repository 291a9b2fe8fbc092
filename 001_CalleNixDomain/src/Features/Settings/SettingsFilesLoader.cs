/*
 * Fills the public properties of any settings object from a JSON file, matching each property to a
 * top-level key by name and converting the text by property type. When the file is the agent
 * settings file, its secure-print keys are first moved into the tool settings file on disk. Errors
 * are logged, not thrown: an unreadable or unparsable file leaves the object unchanged, and a bad
 * key skips only that property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using Serilog;
using Vanara.Extensions.Reflection;

namespace CalleNix.Domain.Features.Settings;

/// <summary>
/// Parses a file content as json and convert to a instance
/// </summary>
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public static class SettingsFilesLoader
{
    private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions
    {
        WriteIndented = true,
    };

    public static void ParseSettingFile<T>(this T agentSettings, string fileName)
    {
        // Only files that are both missing and not one of the three known settings paths are
        // skipped quietly. A missing known file fails at the read below and is logged with empty
        // content.
        if (ShouldIgnore(fileName))
        {
            return;
        }

        string fileContent = string.Empty;
        try
        {
            fileContent = File.ReadAllText(fileName);
            JsonNode? json = JsonNode.Parse(fileContent);
            if (json == null)
            {
                throw new ParserException(fileName + " resulted in a null json");
            }

            // This is an exact string comparison with the agent settings path. The secure-print
            // keys it moves are removed from json before the property loop, so they are not
            // applied to the object.
            if (fileName.Equals(ServiceDefaults.AgentSettingsJsonPath))
            {
                LoadSilentSecurePrintSettings(json);
            }

            foreach (PropertyInfo info in typeof(T).GetProperties())
            {
                var jsonNode = json[info.Name];
                if (jsonNode != null)
                {
                    // Nullable property types are unwrapped, so an int? property is parsed like an
                    // int.
                    Type valueType = Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType;
                    ParseValue(agentSettings, valueType, info.Name, jsonNode);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("Error parsing file {0}\nContent: {1}\nError: {2}", fileName, fileContent, ex.Message);
        }
    }

    /// <summary>
    /// Dispatches on the property's type, and whitespace-only text leaves the property unchanged.
    /// Types other than enum, bool, int, string and those matched by the Uri branch are ignored. A
    /// failure is logged per key, so the other properties still load.
    /// </summary>
    private static void ParseValue<T>(T agentSettings, Type type, string propName, JsonNode rawValue)
    {
        string str = rawValue.ToString();
        if (string.IsNullOrWhiteSpace(str))
        {
            return;
        }

        TypeCode code = Type.GetTypeCode(type);

        try
        {
            if (type.IsEnum)
            {
                // Enum.Parse accepts a member name or a numeric string. Any other text throws and
                // is logged below.
                agentSettings?.SetPropertyValue(propName, Enum.Parse(type, str));
            }
            else if (code == TypeCode.Boolean)
            {
                ParseBool(agentSettings, str, propName);
            }
            else if (code == TypeCode.Int32)
            {
                ParseInt(agentSettings, str, propName);
            }
            else if (code == TypeCode.String)
            {
                agentSettings?.SetPropertyValue(propName, str);
            }
            else if (code == Type.GetTypeCode(typeof(Uri)))
            {
                ParseUri(agentSettings, str, propName);
            }
        }
        catch (Exception)
        {
            Log.Error("Key {0} has a invalid value", propName);
        }
    }

    /// <summary>
    /// Quotes are stripped first, so numeric text counts as a flag: "1" or "2" give true, and "0"
    /// or "-1" give false. Other text must be a JSON true or false literal; otherwise
    /// deserialization throws and ParseValue logs the key.
    /// </summary>
    private static void ParseBool<T>(T agentSettings, string valueStr, string propName)
    {
        valueStr = valueStr.Replace("\"", string.Empty).Replace("'", string.Empty);
        if (int.TryParse(valueStr, out int intValue))
        {
            agentSettings?.SetPropertyValue(propName, intValue > 0);
            return;
        }

        bool value = JsonSerializer.Deserialize<bool>(valueStr);
        agentSettings?.SetPropertyValue(propName, value);
    }

    private static void ParseInt<T>(T agentSettings, string valueStr, string propName)
    {
        // After quotes are stripped, non-numeric or out-of-range text makes int.Parse throw, which
        // ParseValue logs.
        valueStr = valueStr.Replace("\"", string.Empty).Replace("'", string.Empty);
        agentSettings?.SetPropertyValue(propName, int.Parse(valueStr));
    }

    private static void ParseUri<T>(T agentSettings, string valueStr, string propName)
    {
        // The Uri constructor requires an absolute URI, so a relative value throws and ParseValue
        // logs it.
        Uri uri = new Uri(valueStr);
        agentSettings?.SetPropertyValue(propName, uri);
    }

    private static bool ShouldIgnore(string fileName)
    {
        var fileExists = File.Exists(fileName);
        var hasKnownPath = fileName == ServiceDefaults.AgentSettingsJsonPath ||
                           fileName == ServiceDefaults.ToolSettingsJsonPath ||
                           fileName == ServiceDefaults.AboutSettingsJsonPath;
        return !fileExists && !hasKnownPath;
    }

    /// <summary>
    /// Moves the secure-print keys from the agent JSON into the tool settings file. The two flags
    /// move only if they parse as booleans, while the releaser address moves as text. Both files
    /// are rewritten, tool file first, only when at least one key moved. Any failure, such as a
    /// missing tool file, is logged, and the agent JSON keeps whatever removals already happened.
    /// </summary>
    private static void LoadSilentSecurePrintSettings(JsonNode json)
    {
        try
        {
            var toolSettingsContent = File.ReadAllText(ServiceDefaults.ToolSettingsJsonPath);
            JsonNode? toolSettings = JsonNode.Parse(toolSettingsContent);
            if (toolSettings == null)
            {
                return;
            }

            var enableSecurePrint = json["EnableSecurePrint"];
            var enableSecurePrintReleaser = json["ReleaserAddress"];
            var enableRetainOrPrint = json["EnableRetainOrPrint"];

            bool shouldUpdateFiles = false;

            if (enableSecurePrint != null && bool.TryParse(enableSecurePrint.ToString(), out bool enableSP))
            {
                toolSettings["EnableSecurePrint"] = enableSP;
                json.AsObject().Remove("EnableSecurePrint");
                shouldUpdateFiles = true;
            }

            if (enableSecurePrintReleaser != null)
            {
                toolSettings["ReleaserAddress"] = enableSecurePrintReleaser.ToString();
                json.AsObject().Remove("ReleaserAddress");
                shouldUpdateFiles = true;
            }

            if (enableRetainOrPrint != null && bool.TryParse(enableRetainOrPrint.ToString(), out bool enableBothSP))
            {
                toolSettings["EnableRetainOrPrint"] = enableBothSP;
                json.AsObject().Remove("EnableRetainOrPrint");
                shouldUpdateFiles = true;
            }

            if (shouldUpdateFiles)
            {
                var updatedToolSettings = toolSettings.ToJsonString(jsonOptions);
                var updatedAgentSettings = json.ToJsonString(jsonOptions);

                File.WriteAllText(ServiceDefaults.ToolSettingsJsonPath, updatedToolSettings);
                File.WriteAllText(ServiceDefaults.AgentSettingsJsonPath, updatedAgentSettings);
            }
        }
        catch (Exception ex)
        {
            Log.Error("Error reading silent settings for Secure Print: {0}", ex.Message);
        }
    }
}
