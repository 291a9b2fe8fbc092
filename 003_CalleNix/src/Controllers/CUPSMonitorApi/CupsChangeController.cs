/*
 * Handles a notice that the CUPS setup has changed. It does the work on a separate thread and
 * answers 200 at once. The thread first installs the CUPS backends and then runs printer
 * monitoring setup again, strictly in that order. Both steps use the application-stopping token
 * rather than the request token, because the request is over long before the work finishes.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;

using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Features.PrinterMonitoring.CUPS;

namespace CalleNix.Controllers.CupsMonitorApi
{
    [Route("/api/v1/CupsChange")]
    [ApiController]
    public class CupsChangeController : ControllerBase
    {
        private readonly IPrinterMonitoringFeature printerMonitoringFeature;
        private readonly IHostApplicationLifetime applicationLifetime;
        private readonly ICupsBackendInstaller cupsBackendInstaller;

        public CupsChangeController(
            IPrinterMonitoringFeature printerMonitoringFeature,
            IHostApplicationLifetime applicationLifetime,
            ICupsBackendInstaller cupsBackendInstaller)
        {
            this.printerMonitoringFeature = printerMonitoringFeature;
            this.applicationLifetime = applicationLifetime;
            this.cupsBackendInstaller = cupsBackendInstaller;
        }

        [HttpPost]
        [ProducesResponseType(202)]
        [ProducesResponseType(400)]
        [ProducesResponseType(422)]
        public Task<IActionResult> Post(CancellationToken cToken)
        {
            JobContext.Logger.Debug("POST /api/v1/CupsChange");

            //Run the execution on a new thread as fast as possible to avoid a CUPS timeout
            new Thread(() =>
                {
                    try
                    {
                        // First, we need to ensure the TORRELIO Print CUPS backends are ready to use
                        this.cupsBackendInstaller.Install(this.applicationLifetime.ApplicationStopping).Wait(CancellationToken.None);

                        // After, we install the printer monitoring system
                        this.printerMonitoringFeature.ExecuteFeature(false, this.applicationLifetime.ApplicationStopping).Wait(CancellationToken.None);
                    }
                    catch (Exception ex)
                    {
                        // Failures are only logged, at debug level, because the HTTP response does
                        // not wait for this thread and has nothing left to report them to.
                        JobContext.Logger.Debug("POST /api/v1/CupsChange background execution failed: " + ex);
                    }
                }
            ).Start();

            return Task.FromResult((IActionResult)Ok());
        }
    }
}
