/*
 * Takes a delete request for a locally held secure print job and hands it to
 * IDeletedLocalJobProcessor. Both outcomes return HTTP 200 with a ReleaserApiResponse as
 * text/json. A success carries Result Ok; a failure carries Result Error with the exception
 * message.
 */
using System.Text.Json;

using Microsoft.AspNetCore.Mvc;

using CalleNix.Domain.Features.SecurePrint;
using CalleNix.Domain.Models.ReleaserModels;

namespace CalleNix.Controllers.LocalSecurePrintApi;

[Route("JalvaTec/torrelioPrint/Agent/SecurePrint/[controller]")]
[ApiController]
public class DeleteJobController : ControllerBase
{
    private readonly IDeletedLocalJobProcessor deletedLocalJobProcessor;

    public DeleteJobController(IDeletedLocalJobProcessor deletedLocalJobProcessor)
    {
        this.deletedLocalJobProcessor = deletedLocalJobProcessor;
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
        [FromBody] DeleteJobApiInput input, CancellationToken cToken)
    {
        try
        {
            await this.deletedLocalJobProcessor.Process(input, cToken);

            string apiResponse = JsonSerializer.Serialize(
                new ReleaserApiResponse 
                { 
                    Result = ReleaserRequestResult.Ok 
                });

            // Content with an explicit text/json media type sends the serialized string unchanged,
            // unlike Ok with a string.
            return Content(apiResponse, "text/json");
        }
        catch (Exception ex)
        {
            // The exception is turned into a response rather than rethrown, so callers must check
            // Result, not the status code, to spot a failure.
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
