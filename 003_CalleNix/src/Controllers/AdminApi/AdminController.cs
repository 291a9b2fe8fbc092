using Microsoft.AspNetCore.Mvc;
using CalleNix.Domain.Features.Authentication;
using CalleNix.Domain.Features.ChargeBack;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Features.NPL;
using CalleNix.Domain.Features.Settings;
using CalleNix.Domain.Models.Requests;
using CalleNix.Application.Features;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Serilog.Events;
using System.Text;

namespace CalleNix.Controllers.AdminApi {
    /// <summary>
    /// Admin end-point controls endpoints for authorized nprint pilot applications.
    /// </summary>
    /// <remarks>
    /// Instantiates a new instance of the controller.
    /// </remarks>
    /// <param name="printLogFeature">Dependency Injected reference of a <see cref="IPrintLogFeature"/> instance.</param>
    /// <param name="controlSettingsManager">Dependency Injected reference of a <see cref="IControlSettingsManager"/> instance.</param>
    /// <param name="chargebackAccountsManager">Dependency Injected reference of a <see cref="IChargebackAccountsManager"/> instance.</param>
    /// <param name="authenticationDomains">Dependency Injected reference of a <see cref="IAuthenticationDomains"/> instance.</param>
    /// <param name="errorLogsSink">Dependency Injected reference of a <see cref="IErrorLogsSink"/> instance.</param>
    /// <param name="timeUpdateFeature">Dependency Injected reference of a <see cref="TimeUpdateFeature"/> instance.</param>
    [Route("api/v1/admin")]
    public class AdminController(IPrintLogFeature printLogFeature, IControlSettingsManager controlSettingsManager, IChargebackAccountsManager chargebackAccountsManager, IAuthenticationDomains authenticationDomains, IErrorLogsSink errorLogsSink, TimeUpdateFeature timeUpdateFeature) : ControllerBase {
        /// <summary>
        /// Forces the service to create a print log and send it to TORRELIO's Print Host.
        /// </summary>
        /// <remarks>
        /// This request does not require any input and only responds to the local instance of TORRELIO Print Agent.
        /// </remarks>
        /// <param name="cToken">Request cancellation token.</param>
        /// <returns>A confirmation message.</returns>
        [HttpGet]
        [Route("print-log")]
        [ProducesResponseType((int)HttpStatusCode.Accepted)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.UnprocessableEntity)]
        public async Task<IActionResult> PrintLog(CancellationToken cToken)
        {
            try
            {
                // The guard skips the Debug call entirely when that level is disabled.
                if (Log.IsEnabled(LogEventLevel.Debug))
                    Log.Debug($"GET api/v1/admin/print-log");
                // Admin actions are limited to callers on the local machine. On macOS Kestrel also
                // listens on every interface, so this check is what keeps remote callers out.
                if (!IPAddress.IsLoopback(HttpContext.Connection.RemoteIpAddress))
                    return StatusCode((int)HttpStatusCode.Forbidden, "Only the local machine can make this request. Please use the address http://127.0.0.1:56564");

                // Any exception from the feature goes to the catch below, so the confirmation is
                // only returned after the feature finishes without throwing.
                await printLogFeature.ExecuteFeature(cToken);
                return Ok("Print Log (NPL) has been created and sent to the TORRELIO Print Host. Check the logs for more information");
            }
            catch (System.Exception e)
            {
                Log.Error(e, $"Error in GET api/v1/admin/print-log");
                // A bare throw keeps the original stack trace, and the pipeline still produces the
                // error response after the failure is logged.
                throw;
            }
        }

        /// <summary>
        /// Forces the service to get the time from the TORRELIO Print Host
        /// </summary>
        /// <remarks>
        /// This request does not require any input and only responds to the local instance of TORRELIO Print Agent.
        /// </remarks>
        /// <param name="cToken">Request cancellation token.</param>
        /// <returns>A confirmation message.</returns>
        [HttpGet]
        [Route("sync-host")]
        [ProducesResponseType((int)HttpStatusCode.Accepted)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.UnprocessableEntity)]
        public async Task<IActionResult> TimeUpdate(CancellationToken cToken)
        {
            try
            {
                if (Log.IsEnabled(LogEventLevel.Debug))
                    Log.Debug($"GET api/v1/admin/sync-host");
                if (!IPAddress.IsLoopback(HttpContext.Connection.RemoteIpAddress))
                    return StatusCode((int)HttpStatusCode.Forbidden, "Only the local machine can make this request. Please use the address http://127.0.0.1:56564");

                // Settings are read first because the time update takes them. The null-forgiving
                // operator only silences the compiler, so a null result is passed on unchanged.
                var settings = await controlSettingsManager.GetControlSettings(cToken, true);
                // These steps run one after another. If any step throws, the remaining steps are
                // skipped and nothing is rolled back.
                await timeUpdateFeature.RunTimeUpdate(cToken, settings!);
                authenticationDomains.GetDomains(cToken, true);
                await chargebackAccountsManager.GetAccounts(cToken, true);

                return Ok("Time update has been completed");
            }
            catch (System.Exception e)
            {
                Log.Error(e, $"Error in GET api/v1/admin/sync-host");
                throw;
            }
        }

        /// <summary>
        /// Returns any errors detected by NPDA.
        /// </summary>
        /// <remarks>
        /// This request does not require any input and only responds to the local instance of TORRELIO Print Agent.
        /// </remarks>
        /// <param name="cToken">Request cancellation token.</param>
        /// <returns>A confirmation message.</returns>
        [HttpGet]
        [Route("errors")]
        [ProducesResponseType((int)HttpStatusCode.Accepted)]
        [ProducesResponseType((int)HttpStatusCode.BadRequest)]
        [ProducesResponseType((int)HttpStatusCode.UnprocessableEntity)]
        public async Task<IActionResult> Errors(CancellationToken cToken)
        {
            try
            {
                if (Log.IsEnabled(LogEventLevel.Debug))
                    Log.Debug($"GET api/v1/admin/errors");
                if (!IPAddress.IsLoopback(HttpContext.Connection.RemoteIpAddress))
                    return StatusCode((int)HttpStatusCode.Forbidden, "Only the local machine can make this request. Please use the address http://127.0.0.1:56564");

                // The error text is returned as an HTML page. If the sink holds no errors, the
                // result is an empty body.
                var errors = new StringBuilder();
                errors.Append("<html><body>");
                foreach (var err in errorLogsSink.GetErrors())
                {
                    // Encoding must come before the newline replacement. Otherwise the inserted
                    // line-break tags would be escaped, and any markup inside the error text would
                    // be rendered instead of shown as text.
                    errors.Append(WebUtility.HtmlEncode(err).Replace("\n", "<br>"));
                    errors.Append("<br><br><hr>");
                }
                errors.Append("</body></html>");
                return Content(errors.ToString(), "text/html");
            }
            catch (System.Exception e)
            {
                Log.Error(e, $"Error in GET api/v1/admin/errors");
                throw;
            }
        }
    }
}
