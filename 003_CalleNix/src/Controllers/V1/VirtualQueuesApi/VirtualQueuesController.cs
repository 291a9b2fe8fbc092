/*
 * Admin create, delete, update and list endpoints for virtual queues, with rate limiting disabled
 * on each action. Create, delete and update validate the JSON body, call IVirtualQueuesService,
 * and turn the result's error code into a success response or this.ApiError. Listing calls the
 * service directly and turns a DatabaseOperationException into a DatabaseError response. On a
 * failed validation, create answers through ApiError with InvalidRequestBody, while delete and
 * update return a plain BadRequest carrying the validation text.
 */
using FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Models.VirtualQueues;
using CalleNix.Extensions;
using CalleNix.Infra.Commons.Attributes;

namespace CalleNix.Controllers.V1.VirtualQueuesApi
{
    /// <summary>
    /// The driver endpoint in VirtualQueuesDriverController shares this base route under its own
    /// driver sub-route.
    /// </summary>
    [Route("/api/v1/virtual-queues")]
    [ApiController]
    public class VirtualQueuesController : ControllerBase
    {
        private readonly IVirtualQueuesService virtualQueuesService;
        private readonly AbstractValidator<VirtualQueuesCreateInput> createInputValidator;
        private readonly AbstractValidator<VirtualQueuesDeleteInput> deleteInputValidator;
        private readonly AbstractValidator<VirtualQueuesUpdateInput> updateInputValidator;

        public VirtualQueuesController(IVirtualQueuesService virtualQueuesService, AbstractValidator<VirtualQueuesCreateInput> createInputValidator, AbstractValidator<VirtualQueuesDeleteInput> deleteInputValidator, AbstractValidator<VirtualQueuesUpdateInput> updateInputValidator)
        {
            this.virtualQueuesService = virtualQueuesService;
            this.createInputValidator = createInputValidator;
            this.deleteInputValidator = deleteInputValidator;
            this.updateInputValidator = updateInputValidator;
        }

        [HttpPost]
        [DisableRateLimiting]
        [Authorize(Roles = "Admin")]
        [AdminApi]
        public async Task<IActionResult> CreateVirtualQueue([FromBody] VirtualQueuesCreateInput input, CancellationToken cToken)
        {
            var validation = await createInputValidator.ValidateAsync(input, cToken);
            if (!validation.IsValid)
            {
                return this.ApiError(ErrorCodes.InvalidRequestBody, validation.ToString());
            }

            var result = await virtualQueuesService.CreateVirtualQueue(input, cToken);

            // On success the service value is written as a text/plain body rather than JSON, so
            // the caller receives it as a raw string.
            return result.GetError() switch
            {
                ErrorCodes.Success => Content(result.Value, "text/plain"),
                _ => this.ApiError(result)
            };
        }

        [HttpDelete]
        [DisableRateLimiting]
        [AdminApi]
        [Authorize(Roles = "Admin")]
        public async Task<IActionResult> RemoveVirtualQueue([FromBody] VirtualQueuesDeleteInput input, CancellationToken cToken)
        {
            var validation = await deleteInputValidator.ValidateAsync(input, cToken);
            if (!validation.IsValid)
            {
                return BadRequest(validation.ToString());
            }

            // Only VirtualQueueId from the validated body is forwarded. The service result decides
            // between an empty 200 and the error response.
            var result = await virtualQueuesService.DeleteVirtualQueue(input.VirtualQueueId, cToken);

            return result.GetError() switch
            {
                ErrorCodes.Success => Ok(),
                _ => this.ApiError(result)
            };
        }

        [HttpPatch]
        [DisableRateLimiting]
        [Authorize(Roles = "Admin")]
        [AdminApi]
        public async Task<IActionResult> UpdateVirtualQueue([FromBody] VirtualQueuesUpdateInput input, CancellationToken cToken)
        {
            var validation = await updateInputValidator.ValidateAsync(input, cToken);
            if (!validation.IsValid)
            {
                return BadRequest(validation.ToString());
            }

            // The whole validated input is forwarded here, whereas delete passes only the id.
            var result = await virtualQueuesService.UpdateVirtualQueue(input, cToken);

            return result.GetError() switch
            {
                ErrorCodes.Success => Ok(),
                _ => this.ApiError(result)
            };
        }


        [HttpGet]
        [DisableRateLimiting]
        [Authorize(Roles = "Admin")]
        [AdminApi]
        public async Task<IActionResult> GetAllVirtualQueues(CancellationToken cToken)
        {
            // GetAll's value is sent as it is, without an error code to inspect, so failures
            // arrive as exceptions. Only DatabaseOperationException is converted here, and any
            // other exception propagates out of the action.
            try
            {
                var result = await virtualQueuesService.GetAll(cToken);
                return Ok(result);
            }
            catch (DatabaseOperationException ex)
            {
                // The exception is logged with its detail, while the client receives only the
                // DatabaseError code with an empty message.
                ServerLog.Error(ex, "Database error");
                return this.ApiError(ErrorCodes.DatabaseError, string.Empty);
            }
        }
    }
}
