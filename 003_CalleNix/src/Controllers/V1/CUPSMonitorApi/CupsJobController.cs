/*
 * Handles a print job posted from CUPS. A job carrying the agent's own conversion marker only has
 * its billing adjusted. Any other job runs through ProcessJob inside a job context. Either way the
 * reply is a JSON-serialized CupsJobResult telling the backend whether to cancel the job.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Features.Policies.Conversion;
using CalleNix.Domain.Models;
using CalleNix.Infra.Commons.Attributes;
using Serilog;
using System.Text.Json;

namespace CalleNix.Controllers.V1.CUPSMonitorApi;

[Route("api/v1/[controller]")]
[ApiController]
[DisableRateLimiting]
public class CupsJobController : ControllerBase
{
    readonly IJobContextManager jobContextManager;
    readonly ICupsJobService cupsJobFeature;
    readonly IConversionHelper conversionHelper;
    public CupsJobController(
        IJobContextManager jobContextManager,
        ICupsJobService cupsJobFeature,
        IConversionHelper conversionHelper)
    {
        this.cupsJobFeature = cupsJobFeature;
        this.conversionHelper = conversionHelper;
        this.jobContextManager = jobContextManager;
    }

    /// <summary>
    /// Processes a CUPS Job (print job)
    /// </summary>
    [HttpPost()]
    [AllowAnonymous]
    [CupsOnly()]
    [DisabledIfPublicServer()]
    public async Task<IActionResult> Post(
        [FromBody]
        PrintJob printJob,
        CancellationToken cToken)
    {
        // JobId must parse as a uint. For example, "abc", "-1" or "4294967296" get 400 before any
        // billing or processing happens.
        if(!uint.TryParse(printJob.JobId, out uint _))
        {
            return BadRequest();
        }

        JobResult jobResult;
        // A job with this option was produced by the agent's own conversion. It skips ProcessJob,
        // its billing is adjusted, and it counts as a success.
        if (printJob.AdditionalOptions.Contains(ServiceDefaults.TORRELIOConvertedJob))
        {
            JobContext.Logger.Information("This job has been converted by the TORRELIO Print Agent. Adjusting billing and ignoring it");
            conversionHelper.AdjustCupsBilling(printJob);

            jobResult = JobResult.Success;
        }
        else
        {
            // ProcessJob runs inside RunOnJobContext, which binds the work to this job and passes
            // back the JobResult that ProcessJob returns.
            jobResult = await jobContextManager.RunOnJobContext(printJob, async () =>
            {
                var retval = await cupsJobFeature.ProcessJob(printJob, cToken);
                return retval;
            }, cToken);
        }
           

        // Any result other than Success asks for cancellation. For example, a failed job
        // serializes to {"Cancel":true}.
        var v = new CupsJobResult { Cancel = jobResult != JobResult.Success };

        return Ok(JsonSerializer.Serialize(v));
    }
}
