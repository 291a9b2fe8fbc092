/*
 * Exposes admin-only endpoints to read and replace the tool settings. GET returns the options
 * monitor's current value. PUT validates the submitted ToolSettings and then passes them to the
 * settings update service; a Success error code yields an empty 200, and anything else an API
 * error response.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using FluentResults;
using FluentValidation;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Models.Settings;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Extensions;
using CalleNix.Infra.Commons.Attributes;
using Microsoft.AspNetCore.RateLimiting;

namespace CalleNix.Controllers.V1.AdminApi;

[DisableRateLimiting]
[Route("api/v1/admin")]
public class ToolSettingsController : ControllerBase
{
    private readonly AbstractValidator<ToolSettings> validator;
    private readonly ISettingsUpdateService settingsUpdateService;
    private readonly IOptionsMonitor<ToolSettings> settings;

    public ToolSettingsController(AbstractValidator<ToolSettings> validator, ISettingsUpdateService settingsUpdateService, IOptionsMonitor<ToolSettings> settings)
    {
        this.validator = validator;
        this.settingsUpdateService = settingsUpdateService;
        this.settings = settings;
    }

    [HttpGet]
    [Authorize(Roles = "Admin")]
    [AdminApi]
    [Route("tool-settings")]
    public async Task<IActionResult> GetSettings(CancellationToken cToken)
    {
        // CurrentValue is read on each request, so the response follows the latest loaded
        // configuration rather than a snapshot taken at startup.
        return Ok(settings.CurrentValue);
    }

    [HttpPut]
    [Authorize(Roles = "Admin")]
    [AdminApi]
    [Route("tool-settings")]
    public async Task<IActionResult> UpdateSettings([FromBody] ToolSettings toolSettings, CancellationToken cToken)
    {
        // The whole object is validated before the update service is called, so an invalid body
        // never reaches it.
        var validationResult = await validator.ValidateAsync(toolSettings, cToken);
        if (!validationResult.IsValid)
        {
            return this.ApiError(Domain.Commons.Exceptions.ErrorCodes.InvalidRequestBody, validationResult.ToString());
        }

        Result<string> result = await settingsUpdateService.Update(toolSettings, cToken);
        // Unlike the print-queue endpoints, no result body is returned on success.
        return result.GetError() == Domain.Commons.Exceptions.ErrorCodes.Success ? Ok() : this.ApiError(result);
    }
}
