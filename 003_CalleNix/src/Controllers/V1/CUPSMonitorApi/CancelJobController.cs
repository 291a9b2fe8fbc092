using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Models;
using CalleNix.Infra.Commons.Attributes;

namespace CalleNix.Controllers.V1.CUPSMonitorApi;

/// <summary>
/// Cancels a print job.
/// </summary>
[Route("api/v1/[controller]")]
[ApiController]
[DisableRateLimiting]
public class CancelJobController : ControllerBase
{
    readonly IJobCancel jobCancel;
    readonly IJobContextManager jobContextManager;
    public CancelJobController(
        IJobCancel jobCancel,
        IJobContextManager jobContextManager)
    {
        this.jobCancel = jobCancel;
        this.jobContextManager = jobContextManager;
    }

    /// <summary>
    /// Cancels a print job.
    /// </summary>
    /// <param name="printJob">The print job to cancel.</param>
    /// <param name="cToken">The cancellation token.</param>
    [HttpPost()]
    [AllowAnonymous]
    [CupsOnly()]
    [DisabledIfPublicServer()]
    public async Task<IActionResult> Post(
        [FromBody] PrintJob printJob,
        CancellationToken cToken)
    {
        // Cancellation runs inside the job context built from printJob. The delegate always
        // reports Success and the outcome is discarded, so the caller gets 200 whenever no
        // exception is thrown.
        await jobContextManager.RunOnJobContext(printJob, async () =>
        {
            // default is passed as the second argument here; LegacyController passes a parsed uint
            // in that position.
            await jobCancel.CancelJobProcess(printJob.JobId, default, cToken);
            return JobResult.Success;
        }, cToken); // No need for priority and stating control.

        return Ok();
    }
}
