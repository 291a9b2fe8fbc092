/*
 * Handles quota viewer login. The control settings are read first, and the credentials and
 * connection go to the authenticator only when the quota type is file based; otherwise an empty
 * result is used and the credentials are not checked. In both cases the current quota type is
 * stamped on the result, which is returned with 200, so the client learns the active quota mode
 * even when no authentication ran. Any exception is logged and returned as 400 with its message in
 * Error.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CalleNix.Domain.Features.Authentication.QuotaViewer;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings.Host;
using CalleNix.Infra.Commons.Attributes;
using Serilog;

namespace CalleNix.Controllers.V1.QuotaViewerApi
{
    /// <summary>
    /// Quota viewer login endpoint.
    /// </summary>
    [Route("api/v1/quotaViewer/Login")]
    [ApiController]
    [DisableRateLimiting]
    public class QuotaViewerAuth : ControllerBase
    {
        private readonly IQuotaViewerAuthenticator quotaViewerAuthenticator;
        private readonly IControlSettingsManager controlSettingsManager;

        public QuotaViewerAuth(
            IQuotaViewerAuthenticator quotaViewerAuthenticator,
            IControlSettingsManager controlSettingsManager)
        {
            this.quotaViewerAuthenticator = quotaViewerAuthenticator;
            this.controlSettingsManager = controlSettingsManager;
        }

        /// <summary>
        /// Authenticates the quota viewer credentials when file based quota is active
        /// and returns the result together with the configured quota type.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        [Confidential]
        [DisabledIfPublicServer]
        public async Task<IActionResult> Post([FromBody] QuotaViewerCredentials quotaViewerCredentials, CancellationToken cToken)
        {
            try
            {
                // Fetched on each request and before the credentials are looked at, because the
                // quota type decides whether they are checked at all.
                var controlSettings = await controlSettingsManager.GetControlSettings(cToken, false);
                // Default result for non file-based quota; apart from QuotaType, it stays as
                // constructed.
                QuotaViewerResult result = new QuotaViewerResult();
                if (controlSettings.QuotaType == QuotaType.FileBaseQuota)
                {
                    result = await quotaViewerAuthenticator.Authenticate(quotaViewerCredentials, Request.HttpContext.Connection, cToken);
                }

                // Assigned after authentication, so it overwrites any QuotaType the authenticator
                // set on its result.
                result.QuotaType = controlSettings.QuotaType;
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Quota Viewer auth error");
                // The raw exception message goes to the client in the Error field of the 400
                // response.
                return BadRequest(new QuotaViewerResult { Error = ex.Message });
            }
        }
    }
}
