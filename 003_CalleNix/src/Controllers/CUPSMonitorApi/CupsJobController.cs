/*
 * Takes a posted print job and replies whether CUPS should cancel it. A job whose
 * AdditionalOptions contain the converted-job marker only has its CUPS billing adjusted. Every
 * other job goes through ICupsJobFeature inside its own job context. The reply is a JSON string of
 * CupsJobResult, where Cancel is true for any JobResult other than Completed.
 */
using System.Text.Json;

using Microsoft.AspNetCore.Mvc;

using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Features.JobProcessing.Cups;
using CalleNix.Domain.Features.Policies.Conversion;
using CalleNix.Domain.Models;

using Serilog;

namespace CalleNix.Controllers.CupsMonitorApi;

[Route("api/v1/[controller]")]
[ApiController]
public class CupsJobController : ControllerBase
{
    private readonly IJobContextManager jobContextManager;
    private readonly ICupsJobFeature cupsJobFeature;
    private readonly IConversionHelper conversionHelper;

    public CupsJobController( IJobContextManager jobContextManager, ICupsJobFeature cupsJobFeature,
        IConversionHelper conversionHelper)
    {
        this.cupsJobFeature = cupsJobFeature;
        this.conversionHelper = conversionHelper;
        this.jobContextManager = jobContextManager;
    }

    [HttpPost]
    [ProducesResponseType(202)]
    [ProducesResponseType(400)]
    [ProducesResponseType(422)]
    public async Task<IActionResult> Post([FromBody] PrintJob printJob, CancellationToken cToken)
    {
        try
        {
            // This guard means the whole job is serialized only when debug logging is on.
            if(Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                Log.Debug("POST api/v1/CupsJob: {0}", JsonSerializer.Serialize(printJob));
            }

            // Starting at Completed makes the converted branch always answer Cancel = false.
            var jobResult = JobResult.Completed;
            if (printJob.AdditionalOptions.Contains("TORRELIOConvertedJob"))
            {
                JobContext.Logger.Information("This job has been converted by the TORRELIO Print Agent. Adjusting billing and ignoring it");
                this.conversionHelper.AdjustCupsBilling(printJob);
            }
            else
            {
                // The job context wraps processing so that JobContext.Logger and the feature run
                // in this job's scope.
                jobResult = await this.jobContextManager.RunOnJobContext(printJob, async () =>
                {
                    return await this.cupsJobFeature.ProcessJob(printJob, cToken);
                }, cToken);
            }

            var cancelObject =
                new CupsJobResult() { Cancel = jobResult != JobResult.Completed };
            string jsonResponse = JsonSerializer.Serialize(cancelObject);
            return Ok(jsonResponse);
        }
        catch (Exception ex)
        {
            Log.Error("Error in POST api/v1/CupsJob: {0}", ex);
            throw; // to expose it to the API
        }
    }
}
