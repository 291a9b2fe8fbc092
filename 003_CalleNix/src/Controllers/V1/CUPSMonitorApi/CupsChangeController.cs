/*
 * Receives a CUPS change notice, replies 200 at once, and then installs the CUPS backend and syncs
 * printers on a background task. The request waits for none of this work, and failures are only
 * logged.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CalleNix.Domain.Features.PrinterMonitoring.CUPS;
using CalleNix.Domain.Features.PrinterMonitoring.Sync;
using CalleNix.Infra.Commons.Attributes;
using Serilog;

namespace CalleNix.Controllers.V1.CUPSMonitorApi;

/// <summary>
/// Responds to the TORRELIO.PrintAgent.CUPSMonitor.Backend application. Receives notifications about printer and policy changes in CUPS.
/// </summary>
[Route("/api/v1/CupsChange")]
[ApiController]
[DisableRateLimiting]
public class CupsChangeController : ControllerBase
{
    readonly ITimeUpdatePrintersSync printerMonitoringFeature;
    readonly IHostApplicationLifetime applicationLifetime;
    readonly ICupsBackendInstaller cupsBackendInstaller;
    public CupsChangeController(
        ITimeUpdatePrintersSync printerMonitoringFeature,
        IHostApplicationLifetime applicationLifetime,
        ICupsBackendInstaller cupsBackendInstaller)
    {
        this.printerMonitoringFeature = printerMonitoringFeature;
        this.applicationLifetime = applicationLifetime;
        this.cupsBackendInstaller = cupsBackendInstaller;
    }

    /// <summary>
    /// Responds to the TORRELIO.PrintAgent.CUPSMonitor.Backend application. Receives notifications about printer and policy changes in CUPS.
    /// </summary>
    [HttpPost()]
    [AllowAnonymous]
    [CupsOnly()]
    [DisabledIfPublicServer()]
    public Task<IActionResult> Post(
        CancellationToken cToken
        )
    {

        // The task is not awaited, so the caller gets Ok before the work is done. The request
        // token is not used. The work is tied to ApplicationStopping, so it stops when the host
        // shuts down, not when the caller disconnects.
        Task.Run(() =>
        {
            try
            {
                // Wait blocks here, so Sync starts only after Install has finished. If Install
                // throws, Sync is skipped.
                cupsBackendInstaller.Install(applicationLifetime.ApplicationStopping).Wait();
                printerMonitoringFeature.Sync(applicationLifetime.ApplicationStopping).Wait();
            }
            catch (Exception e)
            {
                // Logging is the only place a failure shows up, since nothing observes this task.
                // Exceptions raised through Wait arrive wrapped in an AggregateException.
                Log.Error(e, "Failed to sync CUPS changes");
            }

            return;
        });

        return Task.FromResult<IActionResult>(Ok());
    }
}
