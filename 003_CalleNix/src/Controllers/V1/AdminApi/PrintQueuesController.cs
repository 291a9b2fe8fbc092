/*
 * Serves admin-only endpoints that list print queues and retention groups and change per-queue
 * accounting and secure-print flags. Reads come straight from the in-memory printer cache,
 * combined with the current agent and tool settings. Each write first runs the shared input
 * validator, then passes the printer id and value to the print-queue settings service. The error
 * code on the service result decides between a 200 carrying that result and an API error response.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using FluentResults;
using FluentValidation;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Extensions;
using CalleNix.Infra.Commons.Attributes;
using Microsoft.AspNetCore.RateLimiting;

namespace CalleNix.Controllers.V1.AdminApi;

[DisableRateLimiting]
[Route("/api/v1/admin")]
public class PrintQueuesController : ControllerBase
{
    private readonly IPrintersCache printersCache;
    /// <summary>
    /// The options monitors are read through CurrentValue on every request, so edits to the
    /// reloadable settings files show up without a restart.
    /// </summary>
    private readonly IOptionsMonitor<AgentSettings> settings;
    private readonly IOptionsMonitor<ToolSettings> toolSettings;
    private readonly IPrintQueueSettingsService service;
    private readonly AbstractValidator<PrintQueuesSetSettingInput> validator;

    public PrintQueuesController(IPrintersCache printersCache,
        IOptionsMonitor<AgentSettings> settings,
        IOptionsMonitor<ToolSettings> toolSettings,
        IPrintQueueSettingsService service,
        AbstractValidator<PrintQueuesSetSettingInput> validator)
    {
        this.printersCache = printersCache;
        this.settings = settings;
        this.toolSettings = toolSettings;
        this.service = service;
        this.validator = validator;
    }

    [HttpGet]
    [AdminApi]
    [Authorize(Roles = "Admin")]
    [Route("print-queues")]
    public async Task<IActionResult> GetPrintQueues(CancellationToken cToken)
    {
        // Builds one entry per cached queue. DefaultEnableAccounting is the inverse of the
        // agent-wide DisableAccounting flag, so it is the same for every entry. Secure print is
        // shown only when the tool-wide switch is on: with the switch off, a queue stored with
        // EnableSecurePrint true is still reported as false.
        var printQueueSettings = printersCache.GetAllCacheById()
            .Select(p => new PrintQueuesGetResult
            {
                DefaultEnableAccounting = !settings.CurrentValue.DisableAccounting,
                EnableAccounting = p.Value.EnableAccounting,
                EnableSecurePrint = toolSettings.CurrentValue.EnableSecurePrint ? p.Value.EnableSecurePrint : false,
                Id = p.Value.Id,
                Name = p.Value.PrinterName
            });

        return Ok(printQueueSettings);
    }

    [HttpPatch]
    [AdminApi]
    [Authorize(Roles = "Admin")]
    [Route("print-queues/enable-accounting")]
    public async Task<IActionResult> SetEnableAccounting([FromBody] PrintQueuesSetSettingInput input, CancellationToken cToken)
    {
        // On a validation failure, the response is InvalidRequestBody with the validator's
        // messages as text, and the service is never called.
        var validationResult = await validator.ValidateAsync(input, cToken);
        if (!validationResult.IsValid)
        {
            return this.ApiError(Domain.Commons.Exceptions.ErrorCodes.InvalidRequestBody, validationResult.ToString());
        }

        var result = await service.EnableAccounting(input.PrinterId!, input.Value, cToken);
        // On success, Ok returns the whole result object. Any error code other than Success is
        // turned into an error response by ApiError.
        return result.GetError() == Domain.Commons.Exceptions.ErrorCodes.Success ? Ok(result) : this.ApiError(result);
    }

    [HttpPatch]
    [AdminApi]
    [Authorize(Roles = "Admin")]
    [Route("print-queues/enable-secure-print")]
    public async Task<IActionResult> SetEnableSecurePrint([FromBody] PrintQueuesSetSettingInput input, CancellationToken cToken)
    {
        var validationResult = await validator.ValidateAsync(input, cToken);
        if (!validationResult.IsValid)
        {
            return this.ApiError(Domain.Commons.Exceptions.ErrorCodes.InvalidRequestBody, validationResult.ToString());
        }

        // The secure-print service takes a plain bool, so a missing Value is rejected here before
        // it is unwrapped on the next call.
        if (input.Value == null)
            return this.ApiError(Domain.Commons.Exceptions.ErrorCodes.InvalidRequestBody, "Null value is not allowed");

        var result = await service.EnableSecurePrint(input.PrinterId!, input.Value!.Value, cToken);
        return result.GetError() == Domain.Commons.Exceptions.ErrorCodes.Success ? Ok(result) : this.ApiError(result);
    }

    [HttpGet]
    [AdminApi]
    [Authorize(Roles = "Admin")]
    [Route("retention-groups")]
    public async Task<IActionResult> GetRetentionGroups(CancellationToken cToken)
    {
        // When OnlyReleaserQueues is false, the filter passes every cached queue. When it is true,
        // only queues flagged IsReleaserGroup remain; for example, three cached queues with one
        // releaser group yield a single name.
        var printQueueSettings = printersCache.GetAllCacheById()
            .Where(p => p.Value.IsReleaserGroup || !settings.CurrentValue.OnlyReleaserQueues)
            .Select(p => p.Value.PrinterName);

        return Ok(printQueueSettings);
    }
}
