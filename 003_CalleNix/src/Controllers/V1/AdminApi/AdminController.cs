/*
 * Serves the admin endpoints under api/v1/admin, with rate limiting turned off for all of them.
 * Three actions require the Admin role: one forces a print log to be built and sent, one forces a
 * resync of settings, time, domains and chargeback accounts, and one shows recorded errors as
 * HTML. The token action is anonymous but accepts only loopback callers that present the
 * configured secret, so a local console gets a token there and sends it to the role-protected
 * actions. The controller keeps no state of its own, and each action hands its work to the
 * injected services.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CalleNix.Application.BackgroundServices;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Features.NPL;
using CalleNix.Domain.Features.Authentication;
using CalleNix.Domain.Features.ChargeBack;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models.Settings.Host;
using CalleNix.Infra.Authorization;
using CalleNix.Infra.Commons.Attributes;
using CalleNix.Infra.Commons.Execution;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using static CalleNix.Domain.Defaults.ServiceDefaults;

namespace CalleNix.Controllers.V1.AdminApi;

[Route("api/v1/admin")]
[DisableRateLimiting]
public class AdminController : ControllerBase
{
    readonly IPrintLogFeature printLogFeature;
    readonly IControlSettingsManager controlSettingsManager;
    readonly IChargebackAccountsManager chargebackAccountsManager;
    readonly IAuthenticationDomains authenticationDomains;
    readonly IErrorLogsSink errorLogsSink;
    readonly IAdminTokenService adminTokenService;
    readonly IJwtSecretManager jwtSecretManager;
    readonly TimeUpdateService timeUpdateService;

    public AdminController(
        IPrintLogFeature printLogFeature,
        IControlSettingsManager controlSettingsManager,
        IChargebackAccountsManager chargebackAccountsManager,
        IAuthenticationDomains authenticationDomains,
        IErrorLogsSink errorLogsSink,
        IAdminTokenService adminTokenService,
        IJwtSecretManager jwtSecretManager,
        TimeUpdateService timeUpdateService)
    {
        this.printLogFeature = printLogFeature;
        this.controlSettingsManager = controlSettingsManager;
        this.chargebackAccountsManager = chargebackAccountsManager;
        this.authenticationDomains = authenticationDomains;
        this.errorLogsSink = errorLogsSink;
        this.adminTokenService = adminTokenService;
        this.jwtSecretManager = jwtSecretManager;
        this.timeUpdateService = timeUpdateService;
    }

    /// <summary>
    /// Forces the agent to generate and send a Print Log (NPL) to the TORRELIO Print Host.
    /// </summary>
    [HttpGet()]
    [AdminApi]
    [Authorize(Roles = "Admin")]
    [Route("print-log")]
    public async Task<IActionResult> PrintLog(
        CancellationToken cToken)
    {
        // Awaited, so the Ok reply is sent only after the feature finishes. An exception skips the
        // reply and goes to the ASP.NET Core pipeline.
        await printLogFeature.ExecuteFeature(cToken);

        return Ok("Print Log (NPL) has been created and sent to the TORRELIO Print Host. Check the logs for more information");
    }

    /// <summary>
    /// Forces the agent to do a time update sync and refresh all policies, printers and associated accounts.
    /// </summary>
    [HttpGet()]
    [AdminApi]
    [Authorize(Roles = "Admin")]
    [Route("sync-host")]  
    public async Task<IActionResult> TimeUpdate(
        CancellationToken cToken)
    {
        // Settings are loaded first with forceDownload set, because RunTimeUpdate takes them as an
        // argument and has to work from this fresh copy.
        var settings = await controlSettingsManager.GetControlSettings(cToken, forceDownload: true);

        await timeUpdateService.RunTimeUpdate(cToken, settings);

        // Domains and chargeback accounts are resynced only after the time update has returned.
        authenticationDomains.GetDomains(cToken, forceSync: true);
        await chargebackAccountsManager.GetAccounts(cToken, forceSync: true);

        return Ok("Time update has been completed");
    }

    /// <summary>
    /// Returns the errors from the last run.
    /// </summary>
    [HttpGet()]
    [AdminApi]
    [Authorize(Roles = "Admin")]
    [Route("errors")]
    public async Task<IActionResult> Errors(
        CancellationToken cToken)
    {
        var html = new StringBuilder();
        html.Append("<html><body>");
        // Each entry is HTML-encoded before newlines become <br>, so markup inside a message shows
        // as text while its line breaks remain. For example, "a<b\nc" becomes "a&lt;b<br>c".
        // Encoding after the replacement would escape the <br> tags as well.
        foreach (var line in errorLogsSink.GetErrors())
        {
            html.Append(WebUtility.HtmlEncode(line).Replace("\n", "<br>"));
            html.Append("<br><br><hr>");
        }
        html.Append("</body></html>");
        
        return Content(html.ToString(), "text/html");
    }

    /// <summary>
    /// Returns the admin's JWT token to do console admin operations
    /// </summary>
    /// <param name="secret">JwtSecret found in the config.json</param>
    [HttpPost()]
    [Route("token")]
    [AdminApi]
    [AllowAnonymous]
    public async Task<IActionResult> Token(
            [FromQuery] string secret,
            CancellationToken cToken
        )
    {

        // Only the localhost can ask for tokens. 
        if (!IPAddress.IsLoopback(HttpContext.Connection.RemoteIpAddress!))
        {
            // Non-loopback callers get 403 before the secret is checked, so the comparison below
            // runs only for requests from 127.x.x.x or ::1.
            return StatusCode(StatusCodes.Status403Forbidden, "Only the local machine can make this request.");
        }

        // An exact, case-sensitive string match against the manager's current secret. A mismatch
        // returns 400, not 403.
        if (jwtSecretManager.Secret != secret)
        {
            return BadRequest("ConnectionErrorAgentServiceDescription");
        }

        return Ok(adminTokenService.GetAdminToken());
    }
}
