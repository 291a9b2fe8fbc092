/*
 * Receives a request to delete a locally held secure print job and hands it to the deleted-job
 * processor. Both outcomes are serialized into a ReleaserApiResponse and sent with HTTP 200 as
 * text/json. Callers must therefore read Result, not the status code, to tell success from
 * failure.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;
using CalleNix.Domain.Models.ReleaserModels;
using CalleNix.Infra.Commons.Attributes;
using System.Text.Json;

namespace CalleNix.Controllers.V1.LocalSecurePrintApi
{
    [Route("JalvaTec/torrelioPrint/Agent/SecurePrint/[controller]")]
    [ApiController]
    [DisableRateLimiting]
    public class DeleteJobController : ControllerBase
    {
        private readonly IDeletedLocalJobProcessor deletedLocalJobProcessor;
        public DeleteJobController(IDeletedLocalJobProcessor deletedLocalJobProcessor)
        {
            this.deletedLocalJobProcessor = deletedLocalJobProcessor;
        }

        [HttpPost]
        [AllowAnonymous]
        [DisabledIfPublicServer]
        public async Task<IActionResult> Post([FromBody] DeleteJobApiInput input, CancellationToken cToken)
        {
            try
            {
                // Success is reported only after Process completes; any exception it throws,
                // cancellation included, goes to the catch block.
                await this.deletedLocalJobProcessor.Process(input, cToken);
                var result = new ReleaserApiResponse { Result = ReleaserRequestResult.Success };
                // Serialized by hand with JsonSerializer defaults, so property names keep their C#
                // casing instead of the camelCase that Ok() would produce under ASP.NET Core's web
                // defaults.
                var stringResult = JsonSerializer.Serialize(result);
                return Content(stringResult, "text/json");
            }
            catch (Exception ex)
            {
                // The exception message becomes ErrorDescription in the body, while the status
                // code stays 200.
                var result = new ReleaserApiResponse { Result = ReleaserRequestResult.Fail, ErrorDescription = ex.Message };
                var stringResult = JsonSerializer.Serialize(result);
                return Content(stringResult, "text/json");
            }
        }
    }
}
