/*
 * Legacy job routes whose body is a JSON array of strings. ProcessJob stores accounting info
 * decoded from the first element in the legacy cache. ReversalJob cancels the job named by the
 * first element, passing the second element as a number. Both routes log errors and answer 400
 * with a generic message, and neither has an authorization attribute.
 */
using Microsoft.AspNetCore.Mvc;
using CalleNix.Domain.Features.JobProcessing;
using CalleNix.Domain.Features.Quotas;
using CalleNix.Domain.Legacy.Cache;
using CalleNix.Domain.Legacy.Models;
using Serilog;
using System.Text.Json;

namespace CalleNix.Controllers.V1.Legacy;

[Route("JalvaTec/torrelioPrint/Agent/Job/")]
public class LegacyController : ControllerBase
{
    readonly IJobLegacyCache jobLegacyCache;
    readonly IReversalQuotas reversalQuotas;
    readonly IJobCancel jobCancel;

    public LegacyController(
        IJobLegacyCache jobLegacyCache,
        IJobCancel jobCancel,
        IReversalQuotas reversalQuotas)
    {
        this.jobCancel = jobCancel;
        this.jobLegacyCache = jobLegacyCache;
        this.reversalQuotas = reversalQuotas;
    }

    [HttpPost]
    [Route("ProcessJob")]
    public IActionResult ProcessJob(
        [FromBody]
        string[] value,
        CancellationToken cToken)
    {
        try
        {
            Log.Debug("[POST] /JalvaTec/torrelioPrint/Agent/Job/ProcessJob called with value: {Value}", value[0]);
            // The first element holds JSON as a string, so the body is double-encoded, for example
            // ["{\"Field\":1}"]. Malformed JSON or an empty array throws, which the catch below
            // turns into 400.
            var jobAccountingInfo = JsonSerializer.Deserialize<JobAccountingInfo>(value[0]);

            // Deserialize returns null when the element is the JSON literal null.
            if (jobAccountingInfo is null)
            {
                Log.Error("Failed to deserialize JobAccountingInfo from request body");
                return BadRequest("Invalid job accounting info");
            }

            // The cache is reached only after deserialization has succeeded and returned a
            // non-null result.
            jobLegacyCache.AddJobAccountingInfo(jobAccountingInfo);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error processing job accounting info: {Message}", e.Message);
            return BadRequest("Error processing job accounting info");
        }

        return Ok();
    }

    [HttpPost]
    [Route("ReversalJob")]
    public async Task<IActionResult> ReversalJob(
        [FromBody]
        string[] value,
        CancellationToken cToken)
    {
        Log.Debug("[POST] /JalvaTec/torrelioPrint/Agent/Job/ReversalJob called with value: {Value}", value[0]);

        try
        {
            // value[1] must parse as a uint. For example, "12" works, while "-1" or "abc" throws
            // and ends in 400, as does an array with fewer than two items.
            await jobCancel.CancelJobProcess(value[0], uint.Parse(value[1]), cToken);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error reversing job: {Message}", e.Message);
            return BadRequest("Error reversing job");
        }

        return Ok();
    }
}
