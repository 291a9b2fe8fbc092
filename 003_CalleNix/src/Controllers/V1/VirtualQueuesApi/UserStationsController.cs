/*
 * Lists the user stations of one virtual queue for admin callers: the queue id comes from the
 * query string, an empty id is rejected before the service is called, and the service result
 * becomes either 200 with the stations or an API error.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Services;
using CalleNix.Extensions;
using CalleNix.Infra.Commons.Attributes;

namespace CalleNix.Controllers.V1.VirtualQueuesApi
{
    [Route("/api/v1/admin/user-stations")]
    public class UserStationsController : ControllerBase
    {
        private readonly IUserStationService userStationService;

        public UserStationsController(IUserStationService userStationService)
        {
            this.userStationService = userStationService;
        }

        [HttpGet]
        [DisableRateLimiting]
        [Authorize(Roles = "Admin")]
        [AdminApi]
        public async Task<IActionResult> GetAllStations([FromQuery] Guid virtualQueueId, CancellationToken cToken)
        {
            // A query value that is missing binds to Guid.Empty, so this check catches a request
            // that leaves out virtualQueueId.
            if (virtualQueueId == Guid.Empty)
            {
                return this.ApiError(ErrorCodes.InvalidRequestBody, string.Empty);
            }

            var result = await userStationService.GetAll(virtualQueueId, cToken);

            return result.GetError() switch
            {
                ErrorCodes.Success => Ok(result.Value),
                _ => this.ApiError(result)
            };
        }
    }
}
