/*
 * Takes a release request for a locally held secure print job and passes it to
 * IReleasedLocalJobProcessor. The outcome goes back in a ReleaserApiResponse serialized as
 * text/json. The status is 200 either way: success and failure differ only in Result, and a
 * failure carries the exception message in ErrorDescription.
 */
using System.Text.Json;

using Microsoft.AspNetCore.Mvc;

using CalleNix.Domain.Features.SecurePrint;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Controllers.LocalSecurePrintApi;

[Route("JalvaTec/torrelioPrint/Agent/SecurePrint/[controller]")]
[ApiController]
public class ReleaseJobController : ControllerBase
{
    private readonly IReleasedLocalJobProcessor processor;

    public ReleaseJobController(IReleasedLocalJobProcessor processor)
    {
        this.processor = processor;
    }

    /// <summary>
    /// Do not use or call this API explicitly, this API is for JalvaTec Internal use only.
    /// Maintenance, compatibility and security of this API is not guaranteed.
    /// </summary>
    [HttpPost]
    [ProducesResponseType(202)]
    [ProducesResponseType(400)]
    [ProducesResponseType(422)]
    public async Task<IActionResult> Post(
        [FromBody] ReleaseJobApiInput input, CancellationToken cToken)
    {
        try
        {
            await this.processor.Process(input, cToken);
            
            string apiResponse = JsonSerializer.Serialize(
                new ReleaserApiResponse 
                { 
                    Result = ReleaserRequestResult.Ok 
                });

            // Content keeps the serialized JSON string as it is and labels it text/json.
            return Content(apiResponse, "text/json");
        }
        catch (Exception ex)
        {
            // Any exception from Process is caught here and reported, never passed on to the
            // ASP.NET Core error handling.
            string apiResponse = JsonSerializer.Serialize(
                new ReleaserApiResponse 
                {
                    Result = ReleaserRequestResult.Error, 
                    ErrorDescription = ex.Message
                });

            return Content(apiResponse, "text/json");
        }
    }
}
