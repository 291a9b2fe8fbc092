/*
 * Handles the end of a CUPS job with its exit code. Exit code 0 confirms the job's billing, and
 * any other code cancels the job's processing. In both cases the job is then removed from the
 * recently processed jobs.
 */
using Microsoft.AspNetCore.Mvc;

using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Features.PrintJobBilling;

using Serilog;

namespace CalleNix.Controllers.CupsMonitorApi;

[Route("api/v1/[controller]")]
[ApiController]
public class EndCupsJobController : ControllerBase
{
    private readonly IBillingFeature billingFeature;
    private readonly IJobCancel jobCancel;
    private readonly IRecentlyProcessedJobs recentlyProcessedJobs;

    public EndCupsJobController(IBillingFeature billingFeature,
        IJobCancel jobCancel, IRecentlyProcessedJobs recentlyProcessedJobs)
    {
        this.jobCancel = jobCancel;
        this.recentlyProcessedJobs = recentlyProcessedJobs;
        this.billingFeature = billingFeature;
    }

    [HttpPost]
    [ProducesResponseType(202)]
    [ProducesResponseType(400)]
    [ProducesResponseType(422)]
    public async Task<IActionResult> Post(
        [FromQuery] string jobId, [FromQuery] int exitCode, CancellationToken cToken)
    {
        Log.Debug("POST /api/v1/EndCupsJob?jobId={0}&exitCode={1}", jobId, exitCode);
        try
        {
            if (exitCode == 0)
            {
                // Only a zero exit code counts as success; negative codes take the cancel path
                // just like positive ones.
                this.billingFeature.ConfirmBilling(jobId);
            }
            else
            {
                await this.jobCancel.CancelJobProcess(jobId, 0, cToken, false);
            }

            // This runs only if confirming or cancelling did not throw; an exception skips it, and
            // the job stays in the recent list.
            this.recentlyProcessedJobs.RemoveJob(jobId);
        }
        catch (Exception ex)
        {
            Log.Error("Error in POST api/v1/EndCupsJob: {0}", ex);
            throw; // to expose it to the API
        }

        return Ok();
    }
}
