/*
 * Reports whether a job id counts as duplicated billing: 200 with an empty body when IsDuplicated
 * returns true, and 404 otherwise.
 */
using Microsoft.AspNetCore.Mvc;

using CalleNix.Domain.Features.PrintJobBilling;

namespace CalleNix.Controllers.CupsMonitorApi;

[Route("api/v1/[controller]")]
[ApiController]
public class BillingExistsController : ControllerBase
{
    private readonly IBillingDuplicatesController duplicatesController;

    public BillingExistsController(IBillingDuplicatesController duplicatesController)
    {
        this.duplicatesController = duplicatesController;
    }

    [HttpGet]
    [ProducesResponseType(202)]
    [ProducesResponseType(400)]
    [ProducesResponseType(422)]
    public Task<IActionResult> Get([FromQuery] string jobId)
    {
        // The check is synchronous; Task.FromResult only fits the async action signature.
        return Task.FromResult<IActionResult>(this.duplicatesController.IsDuplicated(jobId) ? 
            Ok() : NotFound());
    }
}
