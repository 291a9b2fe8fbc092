using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CalleNix.Application.BackgroundServices;
using CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;
using CalleNix.Domain.Models.ReleaserModels;
using CalleNix.Infra.Commons.Attributes;
using Serilog;
using System.Text.Json;

namespace CalleNix.Controllers.V1.LocalSecurePrintApi;

/// <summary>
/// Manages the release of jobs retained by the releaser.
/// </summary>
[Route("JalvaTec/torrelioPrint/Agent/SecurePrint/[controller]")]
[ApiController]
[DisableRateLimiting]
public class ReleaseJobController : ControllerBase
{
    readonly ILocallyRetainedJobManager locallyRetainedJobManager;

    /// <summary>
    /// Default constructor.
    /// </summary>
    /// <param name="locallyRetainedJobManager">Processes print jobs that have been retained locally in the print agent.</param>
    public ReleaseJobController(ILocallyRetainedJobManager locallyRetainedJobManager)
    {
        this.locallyRetainedJobManager = locallyRetainedJobManager;
    }

    /// <summary>
    /// Requests the release of a job that has been retained by the releaser.
    /// </summary>
    /// <param name="input">The job information that has been retained. It must contain the same information as the job retained by the releaser.</param>
    /// <param name="cToken">Cancellation token.</param>
    [HttpPost]
    [AllowAnonymous]
    [DisabledIfPublicServer()]
    public async Task<IActionResult> Post(
        [FromBody]
        ReleaseJobApiInput input,
        CancellationToken cToken)
    {
        Log.Debug("[POST]: JalvaTec/torrelioPrint/Agent/SecurePrint/ReleaseJobController {0}", input);

        try
        {
            // ReleaseJob runs on the thread pool and is awaited, so an exception it throws reaches
            // the catch below.
            await Task.Run(() =>
            {
                locallyRetainedJobManager.ReleaseJob(input);
                return;
            });

            var retObj = JsonSerializer.Serialize(new ReleaserApiResponse() { Result = ReleaserRequestResult.Success });

            // Success and failure both return 200. The outcome is carried in Result, with the
            // exception message in ErrorDescription on failure.
            return Content(retObj, "text/json");
        }
        catch (Exception e)
        {
            var retObj = JsonSerializer.Serialize(new ReleaserApiResponse()
            {
                Result = ReleaserRequestResult.Fail,
                ErrorDescription = e.Message
            });

            return Content(retObj, "text/json");
        }
    }
}
