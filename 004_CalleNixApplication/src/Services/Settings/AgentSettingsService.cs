/*
 * Keeps an in-memory view of the agent settings and edits the settings JSON file on disk. Two
 * JObjects are held: lastRawJson mirrors the file's content, and lastAgentSettings mirrors the
 * bound AgentSettings options object. Both are reloaded whenever the options monitor reports a
 * change. Reads return the bound values, filtered to the keys present in the file. Edits first
 * check the key against the AgentSettings properties and parse the value by that property's type,
 * then write the file and update both snapshots. One static semaphore serializes reads, edits and
 * reloads across all instances.
 */
using FluentResults;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Models.Settings;
using System.Text.Json;

namespace CalleNix.Application.Services.Settings;

public class AgentSettingsService : IAgentSettingsService
{
    /// <summary>
    /// Being static, the semaphore is shared by every instance, and a capacity of 1 makes it an
    /// awaitable mutual-exclusion lock.
    /// </summary>
    private static readonly SemaphoreSlim semaphore = new(1, 1);

    private readonly IOptionsMonitor<AgentSettings> settings;
    private readonly IFile file;

    /// <summary>
    /// Parsed copy of the settings file as last read or written; its key set decides which settings
    /// GetLatestAsJson exposes.
    /// </summary>
    private JObject lastRawJson = new();
    /// <summary>
    /// The options object serialized to JSON, so it holds every AgentSettings property, including
    /// ones absent from the file.
    /// </summary>
    private JObject lastAgentSettings = new();
    public AgentSettingsService(IOptionsMonitor<AgentSettings> settings, IFile file)
    {
        this.settings = settings;
        this.file = file;

        // Malformed JSON in the file makes JObject.Parse throw, so construction fails.
        lastRawJson = JObject.Parse(file.ReadAllText(ServiceDefaults.AgentSettingsJsonPath));
        lastAgentSettings = JObject.FromObject(settings.CurrentValue);

        // The reload callback is registered only after both snapshots are initialized.
        settings.OnChange(OnChange);
    }

    public async Task<string> GetLatestAsJson(CancellationToken cToken)
    {
        await semaphore.WaitAsync(cToken);
        try
        {
            // This is a deep copy, so removing keys below leaves the cached snapshot untouched.
            var latestAgentSettings = new JObject(lastAgentSettings);
            
            //remove others that does not exist in settings.json
            var agentExtraSettings = new List<string>();
            // Keys are collected first and removed in a second loop, because removing from a
            // JObject while enumerating it breaks the enumerator. For example, if the options hold
            // keys A and B but the file has only A, the result contains just A.
            foreach (var setting in latestAgentSettings)
            {
                if (!lastRawJson.ContainsKey(setting.Key))
                    agentExtraSettings.Add(setting.Key);
            }

            foreach (var extra in agentExtraSettings)
            {
                latestAgentSettings.Remove(extra);
            }

            return latestAgentSettings.ToString();
        }
        finally
        {
            semaphore.Release();
        }
    }

    public async Task<Result<string>> ChangeSetting(string key, string value, CancellationToken cToken)
    {
        // Validation runs before the lock is taken. The key must match a public AgentSettings
        // property, and that property's type decides how the value string is parsed.
        var propResult = GetAgentSettingsPropertyType(key);
        if (propResult.IsFailed)
        {
            return Result.Fail(propResult.Errors);
        }

        var type = propResult.Value;
        // A false result covers both unparseable values and property types that TryParseValue does
        // not handle.
        if (!TryParseValue(type, value, out var token))
        {
            return Result.Fail(new Error(string.Empty).WithMetadata("ErrorCode", ErrorCodes.InvalidSettingValue));
        }

        await semaphore.WaitAsync(cToken);
        ServerLog.Debug("Changing value of setting {0} to {1}", key, value);
        try
        {
            string newJsonString = string.Empty;
            // The delegate is retried through RetryHelper with a count of 5 and a 5-second span; a
            // false result is treated as a failed write.
            var written = RetryHelper.Retry(5, TimeSpan.FromSeconds(5), () =>
            {
                // The edit is made on a copy, and the caches are replaced only after WriteAllText
                // returns. If the write throws, neither snapshot changes.
                var newJsonAgent = new JObject(lastRawJson);
                newJsonAgent[key] = token;
                newJsonString = newJsonAgent.ToString();

                file.WriteAllText(ServiceDefaults.AgentSettingsJsonPath, newJsonString);

                // The bound snapshot is updated directly rather than waiting for OnChange, so
                // GetLatestAsJson shows the new value at once.
                lastAgentSettings[key] = token;
                lastRawJson = newJsonAgent;

                return true;
            });

            if (!written)
            {
                ServerLog.Error("Failed to write to the settings.json");
                return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.FailedToApplySetting));
            }

            // The success value is the whole new file content, not just the changed entry.
            return Result.Ok(newJsonString);
        }
        finally 
        {
            semaphore.Release();
        }
    }

    public async Task<Result<string>> DeleteSetting(string key, CancellationToken cToken)
    {

        // HostAddress can never be deleted; its name is checked before any other validation.
        if (key == nameof(AgentSettings.HostAddress))
            return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.InvalidSettingKey));

        //make sure this setting already exists
        var propResult = GetAgentSettingsPropertyType(key);
        // The key must still name an AgentSettings property, even if the file does not contain it.
        if (propResult.IsFailed)
        {
            return Result.Fail(propResult.Errors);
        }

        await semaphore.WaitAsync(cToken);
        try
        {
            string newJsonString = string.Empty;
            var written = RetryHelper.Retry(5, TimeSpan.FromSeconds(5), () =>
            {
                ServerLog.Debug("Deleting setting: {0}", key);
                // A key that is missing from the file is not an error: the file is not rewritten,
                // and its current content is returned.
                if (lastRawJson.ContainsKey(key))
                {
                    var newJsonAgent = new JObject(lastRawJson);
                    newJsonAgent.Remove(key);
                    newJsonString = newJsonAgent.ToString();

                    file.WriteAllText(ServiceDefaults.AgentSettingsJsonPath, newJsonString);
                    lastRawJson = newJsonAgent;
                }
                else
                {
                    newJsonString = lastRawJson.ToString();
                }

                // The key is also dropped from the bound snapshot. The next OnChange rebuilds that
                // snapshot from the full options object.
                if(lastAgentSettings.ContainsKey(key))
                {
                    lastAgentSettings.Remove(key);
                }
               

                return true;
            });

            if (!written)
            {
                ServerLog.Error("Failed to write to the settings.json");
                return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.FailedToApplySetting));
            }

            return Result.Ok(newJsonString);
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// Runs as the options monitor callback, so it blocks synchronously on the semaphore instead of
    /// awaiting it. Both snapshots are replaced together, from the file and from the new options
    /// value.
    /// </summary>
    private void OnChange(AgentSettings newSettings)
    {
        semaphore.Wait();

        try
        {
            // The retry's return value is not checked. If reading or parsing throws inside the
            // delegate, the previous snapshots stay in place.
            RetryHelper.Retry(5, TimeSpan.FromSeconds(5), () =>
            {
                var readJson = file.ReadAllText(ServiceDefaults.AgentSettingsJsonPath);
                var newRawJson = JObject.Parse(readJson);

                lastRawJson = newRawJson;
                lastAgentSettings = JObject.FromObject(newSettings);
                return true;
            });
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// The key is matched case-sensitively against public property names. First throws when nothing
    /// matches, and the catch turns that into InvalidSettingKey. Nullable properties yield their
    /// underlying type, so an int? property parses as Int32.
    /// </summary>
    private static Result<Type> GetAgentSettingsPropertyType(string key)
    {
        try
        {
            var property = typeof(AgentSettings).GetProperties().First(p => p.Name == key);
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            return type;
        }
        catch
        {
            return Result.Fail(new Error("").WithMetadata("ErrorCode", ErrorCodes.InvalidSettingKey));
        }
    }

    /// <summary>
    /// Enums are tested before the type codes, because an enum reports the type code of its
    /// underlying integer. Any exception during parsing is logged and reported as false.
    /// </summary>
    private static bool TryParseValue(Type type, string rawValue, out JToken token)
    {
        var typeCode = Type.GetTypeCode(type);
        token = null;

        try
        {
            if (type.IsEnum)
            {
                var backing = Enum.Parse(type, rawValue);
                // The value is stored as its integer, not its name. Enum.Parse accepts either a
                // case-sensitive member name or a numeric string.
                var val = (int)backing;
                token = JToken.FromObject(val);
                return true;
            }

            if (typeCode == TypeCode.Boolean)
            {
                var val = ParseBool(rawValue);
                token = JToken.FromObject(val);
                return true;
            }

            if (typeCode == TypeCode.Int32)
            {
                var val = ParseInt(rawValue);
                token = JToken.FromObject(val);
                return true;
            }

            if (typeCode == TypeCode.String)
            {
                token = JToken.FromObject(rawValue);
                return true;
            }

            // Uri has TypeCode.Object, so this branch is taken for any property type with that
            // code. The value must then parse as an absolute URI, or the constructor throws.
            if (typeCode == Type.GetTypeCode(typeof(Uri)))
            {
                var uri = new Uri(rawValue);
                token = JToken.FromObject(uri);
                return true;
            }

            return false;
        }
        catch
        {
            ServerLog.Error("Invalid setting value: {0}", rawValue);
        }

        return false;
    }

    /// <summary>
    /// Single and double quotes are stripped and the text is lowercased. Integers map by sign, so
    /// "1" or "5" give true and "0" or "-3" give false. Anything else must be a JSON true or false
    /// literal: "'TRUE'" becomes true, while "yes" throws.
    /// </summary>
    private static bool ParseBool(string valueStr)
    {
        valueStr = valueStr
            .Replace("\"", "")
            .Replace("'", "")
            .ToLower();

        if (int.TryParse(valueStr, out var val))
        {
            return val > 0;
        }

        return JsonSerializer.Deserialize<bool>(valueStr);
    }
    
    /// <summary>
    /// Quotes are stripped before int.Parse, so "'42'" yields 42. Non-numeric or out-of-range text
    /// throws, and TryParseValue catches it.
    /// </summary>
    private static int ParseInt(string valueStr)
    {
        valueStr = valueStr
            .Replace("\"", "")
            .Replace("'", "");

        return int.Parse(valueStr);
    }
}
