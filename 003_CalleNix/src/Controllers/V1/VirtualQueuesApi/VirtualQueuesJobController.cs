/*
 * Accepts an uploaded file for printing through a virtual queue at POST
 * /api/v1/virtual-queues/print. The request passes a chain of early exits: the file size is
 * checked against the request body limit, the query input is validated, and the user station and
 * virtual queue ids are read from the caller's token claims. Only when all three pass are the ids
 * copied onto the input. The input then goes to the job service together with the file and the
 * caller's IP, and the service's result decides between 200 and an API error.
 */
using FluentResults;
using FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Logging;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Models.VirtualQueues;
using CalleNix.Extensions;
using CalleNix.Infra.Commons.Attributes;
using CalleNix.Domain.Commons.Exceptions;

namespace CalleNix.Controllers.V1.VirtualQueuesApi
{
    [Route("/api/v1/virtual-queues")]
    [ApiController]
    public class VirtualQueuesJobController : ControllerBase
    {
        #region Members
        private readonly IVirtualQueuesJobService virtualQueuesJobService;
        /// <summary>
        /// Validator for the query-bound print input; it runs before any claim is read.
        /// </summary>
        private readonly AbstractValidator<VirtualQueuesPrintInput> printInputValidator;
        #endregion

        #region .ctor
        public VirtualQueuesJobController(
            IVirtualQueuesJobService virtualQueuesJobService,
            AbstractValidator<VirtualQueuesPrintInput> printInputValidator)
        {
            this.virtualQueuesJobService = virtualQueuesJobService;
            this.printInputValidator = printInputValidator;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Send a print job to virtual queue server.
        /// </summary>
        /// <param name="input">Client information and user station id.</param>
        /// <param name="file">Pdf file.</param>
        /// <param name="cToken">Cancellation token.</param>
        /// <returns>A <see cref="Result"/> that represents method execution.</returns>
        [HttpPost]
        [MaxUploadSize]
        [Confidential]
        [Route("print")]
        [VerifyBannedStations]
        [PublicApi]
        [EnableRateLimiting("public-api")]
        [Authorize(Roles = "UserStation")]
        public async Task<IActionResult> Print(
            [FromQuery] VirtualQueuesPrintInput input,
            IFormFile file,
            CancellationToken cToken)
        {
            // The size is in bytes. For example, a 12 MB upload against a 10 MB body limit returns
            // FileSizeExceededLimits before validation runs.
            var fileLength = file.Length;

            var maxRequestBodySizeFeature = HttpContext.Features.Get<IHttpMaxRequestBodySizeFeature>();
            // MaxRequestBodySize is a nullable long; when it is null, the lifted comparison below
            // is false and the size check passes.
            var maxRequestBodySize = maxRequestBodySizeFeature.MaxRequestBodySize;
            if (fileLength > maxRequestBodySize)
                return this.ApiError(ErrorCodes.FileSizeExceededLimits);

            // Validate print input.
            var validationResult = await this.printInputValidator.ValidateAsync(input, cToken);
            // validationResult.ToString() joins the validator's messages, so the caller gets the
            // reasons in the error body.
            if (!validationResult.IsValid)
                return this.ApiError(ErrorCodes.InvalidRequestBody, validationResult.ToString());

            // Verify JWT claims
            var userStationIdClaim = this.HttpContext.User.Claims.First(c => c.Type == "UserStationId");
            // TryParse rejects a claim value that is not a GUID, so a malformed station id gets
            // InvalidToken instead of reaching the service.
            if (userStationIdClaim == null || !Guid.TryParse(userStationIdClaim.Value, out var userStationId))
                return this.ApiError(ErrorCodes.InvalidToken);

            var virtualQueueIdClaim = this.HttpContext.User.Claims.First(c => c.Type == "VirtualQueueId");
            if (virtualQueueIdClaim == null || !Guid.TryParse(virtualQueueIdClaim.Value, out var virtualQueueId))
                return this.ApiError(ErrorCodes.InvalidToken);

            // The ids come from the token, not the query string: any values the client bound into
            // these properties are overwritten before the service sees the input.
            input.UserStationId = userStationId;
            input.VirtualQueueId = virtualQueueId;

            // The caller's remote address is passed to the service as a string, alongside the
            // input and the file.
            var remoteIp = this.HttpContext.Connection.RemoteIpAddress.ToString();
            var result = await this.virtualQueuesJobService.Print(input, file, remoteIp, cToken);
            // Only ErrorCodes.Success maps to a bare 200; any other code goes through ApiError
            // with the whole result.
            return result.GetError() == ErrorCodes.Success
                ? Ok()
                : this.ApiError(result);
        }
        #endregion
    }
}
