/*
 * Writes new tool settings and database settings as JSON to their files at ServiceDefaults paths.
 * The tool settings are saved whole. The database update merges partial API input with the current
 * values from the options monitor and encrypts a new password with the keyring. Both overloads
 * catch any exception, log it and return a failed Result that carries no ErrorCode metadata.
 */
using System.Text.Json;
using FluentResults;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models.Settings;
using Serilog;

namespace CalleNix.Application.Services.Settings;

public class SettingsUpdateService : ISettingsUpdateService
{
    public SettingsUpdateService(
        IFile file,
        IOptionsMonitor<DatabaseSettings> dbSettings,
        IKeyring keyring
    )
    {
        this.file = file;
        this.dbSettings = dbSettings;
        this.keyring = keyring;
    }

    public async Task<Result> Update(ToolSettings settings, CancellationToken cToken)
    {
        try
        {
            var newSettings = JsonSerializer.Serialize(settings);

            // The full serialized tool settings go to the debug log unchanged.
            Log.Debug("Updating tool settings. New value: {0}", newSettings);

            file.WriteAllText(ServiceDefaults.ToolSettingsJsonPath, newSettings);

            return Result.Ok();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to update tool-settings");
        }

        return Result.Fail(new Error(""));
    }

    public async Task<Result> Update(DatabaseSettingsApiInput settings, CancellationToken cToken)
    {
        try
        {
            // Each null input field keeps its current value; for example, a null Port with a
            // current Port of 5432 keeps 5432. DatabaseType always comes from the current
            // settings, so this input cannot change it.
            var newSettings = new DatabaseSettings
            {
                DatabaseType = dbSettings.CurrentValue.DatabaseType,
                Host = settings.Host ?? dbSettings.CurrentValue.Host,
                Port = settings.Port ?? dbSettings.CurrentValue.Port,
                Name = settings.Name ?? dbSettings.CurrentValue.Name,
                Username = settings.Username ?? dbSettings.CurrentValue.Username,
                Password = dbSettings.CurrentValue.Password
            };

            // Password will be empty if the user did not change it, in this case, keep the current one
            if (!string.IsNullOrWhiteSpace(settings.Password))
                newSettings.Password = Convert.ToBase64String(keyring.Encrypt(settings.Password));

            // Serialization happens after the password is chosen, so the JSON holds either the
            // current stored password or the Base64 text of the newly encrypted one, never the
            // plain text.
            var newSettingsSerialized = JsonSerializer.Serialize(newSettings);

            // The password is left out of this log entry.
            Log.Debug(
                "Updating database-settings. Host: {0}, Port: {1}, Name: {2}, Username: {3}",
                newSettings.Host,
                newSettings.Port,
                newSettings.Name,
                newSettings.Username
            );

            file.WriteAllText(ServiceDefaults.DatabaseSettingsJsonPath, newSettingsSerialized);

            return Result.Ok();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to update database-settings");
        }

        return Result.Fail(new Error(""));
    }

    private readonly IFile file;
    private readonly IOptionsMonitor<DatabaseSettings> dbSettings;
    private readonly IKeyring keyring;
}
