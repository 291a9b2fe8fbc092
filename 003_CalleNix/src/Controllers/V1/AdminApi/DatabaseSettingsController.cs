/*
 * Provides admin-only endpoints at api/v1/admin/database-settings that test a candidate database
 * connection, show the current connection settings and apply new ones. The connection test and the
 * update share one input type and one validator, so the same rules gate both. Reads take values
 * from the options monitor's CurrentValue. The update is delegated to the settings update service.
 * For both the test and the update, the result code picks between an empty 200 and an API error.
 */
using FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Models.Settings;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Extensions;
using CalleNix.Infra.Commons;
using CalleNix.Infra.Commons.Attributes;

namespace CalleNix.Controllers.V1.AdminApi;

[Route("api/v1/admin")]
[DisableRateLimiting]
public class DatabaseSettingsController : ControllerBase
{
    private readonly AbstractValidator<DatabaseSettingsApiInput> validator;
    private readonly IOptionsMonitor<DatabaseSettings> dbSettings;
    private readonly ISettingsUpdateService settingsUpdateService;
    private readonly IDatabaseConnectionTest databaseConnectionTest;

    public DatabaseSettingsController(
        AbstractValidator<DatabaseSettingsApiInput> validator,
        IOptionsMonitor<DatabaseSettings> dbSettings,
        ISettingsUpdateService settingsUpdateService,
        IDatabaseConnectionTest databaseConnectionTest
        )
    {
        this.validator = validator;
        this.dbSettings = dbSettings;
        this.settingsUpdateService = settingsUpdateService;
        this.databaseConnectionTest = databaseConnectionTest;
    }

    [HttpPost]
    [Route("database-settings/connection-test")]
    [AdminApiAttribute]
    [Authorize(Roles = "Admin")]
    public async Task<IActionResult> TestConnection(
        [FromBody] DatabaseSettingsApiInput input, CancellationToken cToken)
    {
        // A missing body is replaced by an empty input object, so validation runs on a non-null
        // value and reports its failures as InvalidRequestBody.
        input ??= new DatabaseSettingsApiInput();

        var validation = await validator.ValidateAsync(input, cToken);
        if (!validation.IsValid)
            return this.ApiError(Domain.Commons.Exceptions.ErrorCodes.InvalidRequestBody, validation.ToString());

        // Success gives an empty 200, and any other code from the test is passed through ApiError
        // with the result.
        var result = await this.databaseConnectionTest.TestConnection(input, cToken);

        return result.GetError() == Domain.Commons.Exceptions.ErrorCodes.Success
            ? Ok()
            : this.ApiError(result);
    }

    [HttpGet]
    [Authorize(Roles = "Admin")]
    [AdminApiAttribute]
    [Route("database-settings")]
    public async Task<IActionResult> GetSettings(CancellationToken cToken)
    {
        // A new object is built field by field so that the stored password is not returned.
        // Password is always "***", whether or not one is configured, unlike the certificate
        // endpoint, which blanks a null password.
        var output = new DatabaseSettings
        {
            DatabaseType = this.dbSettings.CurrentValue.DatabaseType,
            Host = this.dbSettings.CurrentValue.Host,
            Port = this.dbSettings.CurrentValue.Port,
            Name = this.dbSettings.CurrentValue.Name,
            Username = this.dbSettings.CurrentValue.Username,
            Password = "***"
        };

        return Ok(output);
    }

    [HttpPut]
    [Authorize(Roles = "Admin")]
    [AdminApiAttribute]
    [Route("database-settings")]
    public async Task<IActionResult> UpdateSettings(
        [FromBody] DatabaseSettingsApiInput input, CancellationToken cToken)
    {
        var validation = await validator.ValidateAsync(input, cToken);
        if (!validation.IsValid)
            return this.ApiError(Domain.Commons.Exceptions.ErrorCodes.InvalidRequestBody, validation.ToString());

        // Only input that passed the same validator as the connection test reaches the update
        // service.
        var result = await this.settingsUpdateService.Update(input, cToken);

        return result.GetError() == Domain.Commons.Exceptions.ErrorCodes.Success
            ? Ok()
            : this.ApiError(result);
    }
}
