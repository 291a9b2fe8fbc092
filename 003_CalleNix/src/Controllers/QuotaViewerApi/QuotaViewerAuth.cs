/*
 * Logs a quota viewer user in, but only when the control settings select the QuotaViewer quota
 * type; for any other type it returns an empty QuotaViewerResult. Either way the response states
 * the configured QuotaType. Any exception turns into a 400 response with the message in Error.
 */
using System.Text.Json;

using Microsoft.AspNetCore.Mvc;

using CalleNix.Domain.Features.Authentication.QuotaViewer;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;

using Serilog;

namespace CalleNix.Controllers.QuotaViewerApi;

[Route("api/v1/quotaViewer/Login")]
[ApiController]
public class QuotaViewerAuth : ControllerBase
{
    private readonly IQuotaViewerAuthenticator quotaViewerAuthenticator;
    private readonly IControlSettingsManager controlSettingsManager;

    public QuotaViewerAuth(IQuotaViewerAuthenticator quotaViewerAuthenticator, 
        IControlSettingsManager controlSettingsManager)
    {
        this.quotaViewerAuthenticator = quotaViewerAuthenticator;
        this.controlSettingsManager = controlSettingsManager;
    }

    [HttpPost]
    [ProducesResponseType(200)]
    [ProducesResponseType(500)]
    public async Task<IActionResult> Post([FromBody] QuotaViewerCredentials quotaViewerCredentials, 
        CancellationToken cToken)
    {
        Log.Debug("POST /api/v1/quotaViewer/Login");
        try
        {
            var controlSettings = 
                await this.controlSettingsManager.GetControlSettings(cToken);
            // The result starts empty so other quota types still get an object to carry the quota
            // type.
            var authenticationResults = new QuotaViewerResult();

            if (controlSettings.QuotaType == Domain.Models.Settings.Host.QuotaType.QuotaViewer)
            {
                authenticationResults =
                    await this.quotaViewerAuthenticator.Authenticate(
                        quotaViewerCredentials, this.Request.HttpContext.Connection, cToken);
            }

            // This is set after authentication, so it overwrites any QuotaType the authenticator
            // returned.
            authenticationResults.QuotaType = controlSettings.QuotaType;
            Log.Debug("POST /api/v1/quotaViewer/Login Result: " + JsonSerializer.Serialize(authenticationResults));

            return Ok(authenticationResults);
        }
        catch (Exception ex)
        {
            // Only the message is logged, not the stack trace.
            Log.Error(ex.Message);
            return BadRequest(new QuotaViewerResult { Error = ex.Message });
        }
    }
}
