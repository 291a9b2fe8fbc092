/*
 * Decides, for one job id, what action the print backend should take on that job. It looks the job
 * up in the billing cache and maps the job's state to a BackendAction, which it returns as JSON.
 * The checks run in a fixed priority order, so when several conditions hold, only the first one
 * that matches decides the action.
 */
using System.Text.Json;

using Microsoft.AspNetCore.Mvc;

using CalleNix.Domain.Commons;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Models;

using Serilog;

namespace CalleNix.Controllers.CUPSMonitorApi
{
    [Route("api/v1/[controller]")]
    [ApiController]
    public class BackendActionController : ControllerBase
    {
        /// <summary>
        /// Supplies the PrintJob for the queried id; a null result is handled like an ignored job.
        /// </summary>
        private readonly IBillingCache billingCache;
        private readonly IJobDeleter jobDeleter;

        public BackendActionController(IBillingCache billingCache, IJobDeleter jobDeleter)
        {
            this.jobDeleter = jobDeleter;
            this.billingCache = billingCache;
        }

        [HttpGet]
        [ProducesResponseType(202)]
        [ProducesResponseType(400)]
        [ProducesResponseType(422)]
        public Task<IActionResult> Get([FromQuery] string jobId)
        {
            try
            {
                Log.Debug("GET api/v1/BackendAction?jobId={0}", jobId);
                var backendAction = new BackendAction();

                PrintJob printJob = billingCache.GetCache(jobId);
                // Priority order: unknown or ignored, then redirected, then already converted,
                // then releaser contingency, and otherwise None. For example, a job that is both
                // redirected and converted gets DeleteJobRedirected.
                if (printJob == null || printJob.IsIgnored)
                {
                    // If job not found or job is marked as ignored, just ignore, allow printing.
                    backendAction.Action = BackendJobActions.None;
                }
                else if (printJob.OsInteropInfo.IsRedirectedJob)
                {
                    backendAction.Action = BackendJobActions.DeleteJobRedirected;
                    // The redirected case is the only one that sends the whole job back in the
                    // reply.
                    backendAction.JobInfo = printJob;
                }
                else if (!string.IsNullOrWhiteSpace(printJob.ConvertedCupsJobId))
                {
                    backendAction.Action = BackendJobActions.AllowJobConverted;
                }
                else if (printJob.SecurePrint.ReleaserContingencyMode)
                {
                    backendAction.Action = BackendJobActions.AllowJobLocalHold;
                    // The contingency address goes back as NewDeviceUri together with the
                    // local-hold action.
                    backendAction.NewDeviceUri = printJob.SecurePrint.ReleaserContingencyAddress;
                }
                else
                {
                    backendAction.Action = BackendJobActions.None;
                }

                // The action is serialized by hand, so Ok wraps a string and the response body is
                // this JSON text as a plain string.
                string apiResponse = JsonSerializer.Serialize(backendAction);
                return Task.FromResult((IActionResult)Ok(apiResponse));
            }
            catch (Exception ex)
            {
                Log.Error("Error in GET api/v1/BackendAction: {0}", ex);
                throw; // to expose it to the API
            }
        }
    }
}
