using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Hosting;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.PrinterMonitoring.WinSpool;
using CalleNix.Domain.Models;

namespace CalleNix.Controllers.V1.WinJobsApi
{
    /// <summary>
    /// Api responsible for receiving notifications of new windows print jobs
    /// </summary>
    /// <remarks>
    /// Only for local and internal use.
    /// </remarks>
    [Route("api/v1/win-job")]
    [DisableRateLimiting]
    public class WinJobController : ControllerBase
    {
        private readonly IWinJobNotificationProcessor winJobNotificationProcessor;
        private readonly IHostApplicationLifetime lifetime;

        public WinJobController(IWinJobNotificationProcessor winJobNotificationProcessor, IHostApplicationLifetime lifetime)
        {
            this.winJobNotificationProcessor = winJobNotificationProcessor;
            this.lifetime = lifetime;
        }

        /// <summary>
        /// Gets the notification of a new Windows print job
        /// </summary>
        /// <param name="jobId">The new Windows job Id</param>
        [HttpGet]
        [AllowAnonymous]
        public async Task<IActionResult> ProcessJob([FromQuery] string? jobId, CancellationToken cToken)
        {
            //valida se chamada é interna e o parametro jobId é um numero
            if (HttpContext.Connection.LocalPort != ServiceDefaults.CalleNixPortHttp || !uint.TryParse(jobId, out var jobIdValue))
            {
                return Ok();
            }

            // Uses the application stopping token rather than the request token, so processing
            // continues if the hook disconnects and stops only on shutdown.
            await winJobNotificationProcessor.ProcessNewJob(WinPrintBackendType.Localspl, jobIdValue, lifetime.ApplicationStopping);

            return Ok();
        }
    }
}
