/*
 * Admin endpoints that change a user station's ban flag and remove a user station from a virtual
 * queue. Each action first checks its body with the injected FluentValidation validator and
 * answers InvalidRequestBody with the validation messages when the check fails. Otherwise it calls
 * the banned-user-station service and returns an empty 200 on Success or the mapped API error.
 */
using FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Models.VirtualQueues;
using CalleNix.Extensions;
using CalleNix.Infra.Commons.Attributes;

namespace CalleNix.Controllers.V1.VirtualQueuesApi
{
    /// <summary>
    /// This controller shares its base path with UserStationsController, and its actions sit under
    /// the ban and virtual-queue sub-routes.
    /// </summary>
    [Route("/api/v1/admin/user-stations")]
    [DisableRateLimiting]
    [ApiController]
    public class VirtualQueuesBanController : ControllerBase
    {
        private readonly IBannedUserStationService service;
        private readonly AbstractValidator<UserStationBanInput> banValidator;
        private readonly AbstractValidator<UserStationDeleteInput> deleteValidator;

        public VirtualQueuesBanController(IBannedUserStationService service, AbstractValidator<UserStationBanInput> banValidator, AbstractValidator<UserStationDeleteInput> deleteValidator)
        {
            this.service = service;
            this.banValidator = banValidator;
            this.deleteValidator = deleteValidator;
        }


        [HttpPost]
        [Authorize(Roles = "Admin")]
        [Route("ban")]
        [AdminApi]
        public async Task<IActionResult> SetBanStatus([FromBody] UserStationBanInput input, CancellationToken cToken)
        {
            // Validation runs before the service call, so an invalid body never reaches
            // SetBanStatus. validation.ToString() joins the failure messages into the error
            // detail.
            var validation = await banValidator.ValidateAsync(input, cToken);
            if (!validation.IsValid)
            {
                return this.ApiError(ErrorCodes.InvalidRequestBody, validation.ToString());
            }

            var result = await service.SetBanStatus(input.UserStationId, input.Ban, cToken);

            return result.GetError() switch
            {
                ErrorCodes.Success => Ok(),
                _ => this.ApiError(result)
            };
        }

        [HttpDelete]
        [Authorize(Roles = "Admin")]
        [Route("virtual-queue")]
        [AdminApi]
        public async Task<IActionResult> DeleteVirtualQueue([FromBody] UserStationDeleteInput input, CancellationToken cToken)
        {
            var validation = await deleteValidator.ValidateAsync(input, cToken);
            if (!validation.IsValid)
            {
                return this.ApiError(ErrorCodes.InvalidRequestBody, validation.ToString());
            }

            // The service receives both the station id and the queue id from the body. Its result
            // alone decides between an empty 200 and the error response.
            var result = await service.DeleteUserStation(input.UserStationId, input.VirtualQueueId, cToken);

            return result.GetError() switch
            {
                ErrorCodes.Success => Ok(),
                _ => this.ApiError(result)
            };
        }
    }
}
