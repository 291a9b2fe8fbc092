using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Models;
using CalleNix.Infra.Commons.Attributes;
using System.Text.Json;

namespace CalleNix.Controllers.V1.CUPSMonitorApi;

/// <summary>
/// Requests commands from the backend.
/// </summary>
[Route("api/v1/[controller]")]
[ApiController]
[DisableRateLimiting]
public class BackendActionController : ControllerBase
{
    readonly IBillingCache billingCache;
    public BackendActionController(IBillingCache billingCache)
    {
        this.billingCache = billingCache;
    }

    /// <summary>
    /// Requests an action from the backend.
    /// </summary>
    [HttpGet()]
    [AllowAnonymous]
    [CupsOnly()]
    [DisabledIfPublicServer()]
    public Task<IActionResult> Get(
        [FromQuery] string jobId)
    {
        // The branches below are checked in order and the first match wins. A redirected job, for
        // example, is relayed even if it also has a converted CUPS job id.
        var task = new BackendAction();

        var billingCacheEntry = billingCache.GetCache(jobId);

        // This will be true only on read after the job is confirmend or ignored and the cache still exists.
        if (billingCacheEntry is null || billingCacheEntry.IsIgnored)
        {
            task.Action = BackendJobActions.DoNothing;
        }
        else if (billingCacheEntry.OsInteropInfo.IsRedirectedJob)// This happens when we receive a job with a file not supported by the Agent and we decide to relay the job to the reader CUPS queue.
        {
            task.Action = BackendJobActions.RedirectRelaySource;
            task.JobInfo = billingCacheEntry;
        }
        else if (!string.IsNullOrWhiteSpace(billingCacheEntry.ConvertedCupsJobId))
        {
            task.Action = BackendJobActions.Cancel;
        }
        else if (billingCacheEntry.SecurePrint.ReleaserContingencyMode)
        {
            task.Action = BackendJobActions.Redirect;

            // The job is sent to the releaser's contingency address instead of its original device
            // URI.
            task.NewDeviceUri = billingCacheEntry.SecurePrint.ReleaserContingencyAddress;
        }
        else
        {
            task.Action = BackendJobActions.DoNothing;
        }

        // The serialized JSON is passed to Ok as a string.
        var retJson = JsonSerializer.Serialize(task);

        return Task.FromResult<IActionResult>(Ok(retJson));
    }
}
