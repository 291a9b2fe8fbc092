/*
 * Called when CUPS ends a job. The exit code decides whether billing is confirmed or the job
 * process is cancelled, and then the job is dropped from the recently processed list.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Infra.Commons.Attributes;

namespace CalleNix.Controllers.V1.CUPSMonitorApi
{
    /// <summary>
    /// Ends a CUPS job
    /// </summary>
    [Route("api/v1/[controller]")]
    [ApiController]
    [DisableRateLimiting]
    public class EndCupsJobController : ControllerBase
    {
        readonly IBillingFeature billingFeature;
        readonly IJobCancel jobCancel;
        readonly IRecentlyProcessedJobs recentlyProcessedJobs;
        public EndCupsJobController(
            IBillingFeature billingFeature,
            IJobCancel jobCancel,
            IRecentlyProcessedJobs recentlyProcessedJobs)
        {
            this.jobCancel = jobCancel;
            this.recentlyProcessedJobs = recentlyProcessedJobs;
            this.billingFeature = billingFeature;
        }

        [HttpPost()]
        [AllowAnonymous]
        [CupsOnly()]
        [DisabledIfPublicServer()]
        public async Task<IActionResult> Post(
            [FromQuery] string jobId,
            [FromQuery] int exitCode, // zero means success, nonzero means failure.
            CancellationToken cToken)
        {
            // If job completed normally, then confirm billing. Otherwise, cancel the job.
            if (exitCode == 0)
            {
                // Only an exitCode of exactly 0 confirms billing. Any other value, including a
                // negative one, takes the cancel branch.
                billingFeature.ConfirmBilling(jobId);
            }
            else
            {
                // The second argument is left at its default here, unlike the legacy reversal
                // route, which passes a parsed number.
                await jobCancel.CancelJobProcess(jobId, default, cToken);
            }

            // Runs after either branch. If confirming or cancelling throws, this removal does not
            // happen.
            recentlyProcessedJobs.RemoveJob(jobId); // The job has been removed from cUPS.

            return Ok();
        }
    }
}
