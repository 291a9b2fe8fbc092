/*
 * Exposes admin-only HTTP endpoints at api/v1/admin/agent-settings for reading, changing and
 * deleting agent settings, with rate limiting turned off for the whole controller. Each action
 * hands its work to the injected settings service. Before that, the POST runs the injected
 * FluentValidation validator and the DELETE rejects a blank key, so the service only receives
 * input that passed those checks. Service results become responses by comparing their error code
 * with ErrorCodes.Success.
 */
using FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Models;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Extensions;
using CalleNix.Infra.Commons.Attributes;

namespace CalleNix.Controllers.V1.AdminApi;

[Route("api/v1/admin")]
[DisableRateLimiting]
public class AgentSettingsController : Controller
{
    private readonly IAgentSettingsService service;

    private readonly AbstractValidator<SetAgentSettingsInput> setInputValidator;

    public AgentSettingsController(IAgentSettingsService service,
        AbstractValidator<SetAgentSettingsInput> setInputValidator)
    {
        this.service = service;
        this.setInputValidator = setInputValidator;
    }

    [HttpGet]
    [Authorize(Roles = "Admin")]
    [AdminApiAttribute]
    [Route("agent-settings")]
    public async Task<IActionResult> GetSettings(CancellationToken cToken)
    {
        // Whatever the service returns is passed to Ok unchanged, with no mapping in the
        // controller.
        var output = await this.service.GetLatestAsJson(cToken);

        return Ok(output);
    }

    [HttpPost]
    [Authorize(Roles = "Admin")]
    [AdminApiAttribute]
    [Route("agent-settings")]
    public async Task<IActionResult> ChangeSetting(
        [FromBody] SetAgentSettingsInput input, CancellationToken cToken)
    {
        // A failed validation returns InvalidRequestBody with the validator's message text, and
        // the service is not called.
        var validation = await setInputValidator.ValidateAsync(input, cToken);
        if (!validation.IsValid)
            return this.ApiError(Domain.Commons.Exceptions.ErrorCodes.InvalidRequestBody, validation.ToString());

        var result = await this.service.ChangeSetting(input.Key, input.Value, cToken);
       
        // Only ErrorCodes.Success yields 200 with the service value; any other code goes through
        // ApiError with the result itself.
        return result.GetError() == Domain.Commons.Exceptions.ErrorCodes.Success
           ? Ok(result.Value)
           : this.ApiError(result);
    }

    [HttpDelete]
    [Authorize(Roles = "Admin")]
    [AdminApiAttribute]
    [Route("agent-settings")]
    public async Task<IActionResult> DeleteSetting(
        [FromQuery] string key, CancellationToken cToken)
    {
        // Null, empty or whitespace-only keys such as "  " stop here with InvalidRequestBody and
        // an empty message, so the service never sees them.
        if (string.IsNullOrWhiteSpace(key))
            return this.ApiError(Domain.Commons.Exceptions.ErrorCodes.InvalidRequestBody, "");

        var result = await this.service.DeleteSetting(key, cToken);
        // The result is mapped as in ChangeSetting, so a successful delete returns 200 with the
        // service's value.
        return result.GetError() == Domain.Commons.Exceptions.ErrorCodes.Success
           ? Ok(result.Value)
           : this.ApiError(result);
    }
}
