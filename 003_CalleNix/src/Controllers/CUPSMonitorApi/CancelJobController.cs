/*
 * Takes a print job from the request body and cancels its processing. The work runs inside that
 * job's context, so logging through JobContext.Logger belongs to this job.
 */
using Microsoft.AspNetCore.Mvc;

using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Models;

namespace CalleNix.Controllers.CupsMonitorApi
{
    [Route("api/v1/[controller]")]
    [ApiController]
    public class CancelJobController : ControllerBase
    {
        private readonly IJobCancel jobCancel;
        private readonly IJobContextManager jobContextManager;

        public CancelJobController(IJobCancel jobCancel, IJobContextManager jobContextManager)
        {
            this.jobCancel = jobCancel;
            this.jobContextManager = jobContextManager;
        }

        [HttpPost]
        [ProducesResponseType(202)]
        [ProducesResponseType(400)]
        [ProducesResponseType(422)]
        public async Task<IActionResult> Post([FromBody] PrintJob printJob, CancellationToken cToken)
        {
            // The reply is Ok once the cancel has finished; the JobResult that the delegate
            // returns is not used here.
            await this.jobContextManager.RunOnJobContext(printJob, async () =>
            {
                JobContext.Logger.Debug("POST /api/v1/CancelJob : JobId: " + printJob.JobId);
                // The job id comes from the posted body, not from the query; the other arguments
                // are fixed at 0 and false.
                await this.jobCancel.CancelJobProcess(printJob.JobId, 0, cToken, false);
                return JobResult.Completed;
            }, cToken);

            return Ok();
        }
    }
}
