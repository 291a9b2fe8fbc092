/*
 * Provides admin-only endpoints at api/v1/admin/cert-settings for reading, replacing and resetting
 * the TLS certificate configuration. Reads use the options monitor's CurrentValue, so they reflect
 * whatever configuration is current when the request arrives. Writes and resets go through the
 * certificate service, and its result code decides between 200 and an API error. The PUT carries
 * ConfidentialAttribute and validates its body before anything is configured.
 */
using FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Models.Settings;
using CalleNix.Extensions;
using CalleNix.Infra.Commons.Attributes;

namespace CalleNix.Controllers.V1.AdminApi;

[Route("api/v1/admin")]
[DisableRateLimiting]
public class CertSettingsController : Controller
{
    private readonly IOptionsMonitor<CertificateSettings> certSettings;
    private readonly ITlsCertificateService certificateService;
    private readonly AbstractValidator<CertificateSettings> validator;


    public CertSettingsController(
        IOptionsMonitor<CertificateSettings> certSettings,
        ITlsCertificateService certificateService,
        AbstractValidator<CertificateSettings> validator)
    {
        this.certSettings = certSettings;
        this.certificateService = certificateService;
        this.validator = validator;
    }

    [HttpGet]
    [Authorize(Roles = "Admin")]
    [AdminApiAttribute]
    [Route("cert-settings")]
    public async Task<IActionResult> GetCertificateSettings(
        CancellationToken cToken)
    {
        // The stored password is never echoed back. A null password becomes an empty string, and
        // any other value, even an empty one, becomes "***", so callers can only tell whether one
        // is set. A null path becomes an empty string.
        var settings = new CertificateSettings
        {
            CertificatePassword = certSettings.CurrentValue.CertificatePassword is null ? string.Empty : "***",
            CertificatePath = certSettings.CurrentValue.CertificatePath ?? string.Empty
        };

        return Ok(settings);
    }

    [HttpPut]
    [ConfidentialAttribute]
    [Authorize(Roles = "Admin")]
    [AdminApiAttribute]
    [Route("cert-settings")]
    public async Task<IActionResult> ConfigureCertificate(
         [FromBody] CertificateSettings input, CancellationToken cToken)
    {
        var validation = await validator.ValidateAsync(input, cToken);
        if (!validation.IsValid)
            return this.ApiError(Domain.Commons.Exceptions.ErrorCodes.InvalidRequestBody, validation.ToString());

        // The service call is synchronous, and only the validation step is awaited.
        var result = this.certificateService.ConfigureCertificate(input);
        return result.GetError() == Domain.Commons.Exceptions.ErrorCodes.Success
           ? Ok()
           : this.ApiError(result);
    }

    [HttpDelete]
    [Authorize(Roles = "Admin")]
    [AdminApiAttribute]
    [Route("cert-settings")]
    public async Task<IActionResult> ResetCertificateSettings(
        CancellationToken cToken)
    {
        // Reset takes no input, and cToken is not passed on. Its result maps to an empty 200 on
        // Success and to ApiError otherwise.
        var result = this.certificateService.ResetSettings();
        return result.GetError() == Domain.Commons.Exceptions.ErrorCodes.Success
            ? Ok()
            : this.ApiError(result);
    }
}
