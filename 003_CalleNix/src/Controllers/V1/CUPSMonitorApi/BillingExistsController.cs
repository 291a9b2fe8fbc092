using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Infra.Commons.Attributes;

namespace CalleNix.Controllers.V1.CUPSMonitorApi;

/// <summary>
/// Informs whether a billing entry exists for a given job (by jobId).
/// </summary>
[Route("api/v1/[controller]")]
[ApiController]
[DisableRateLimiting]
public class BillingExistsController : ControllerBase
{
    readonly IBillingDuplicatesController duplicatesController;
    public BillingExistsController(IBillingDuplicatesController duplicatesController)
    {
        this.duplicatesController = duplicatesController;
    }

    /// <summary>
    /// Returns 200 if a billing entry exists (by jobId). Otherwise, returns Not Found.
    /// </summary>
    [HttpGet()]
    [AllowAnonymous]
    [CupsOnly()]
    [DisabledIfPublicServer()]
    public Task<IActionResult> Get(
        [FromQuery] string jobId)
    {
       // An existing entry is detected through the duplicates check. 200 means the jobId is
       // already known there, and 404 means it is not.
       IActionResult retval = duplicatesController.IsDuplicated(jobId) ? Ok() : NotFound();

        return Task.FromResult(retval);
    }
}
