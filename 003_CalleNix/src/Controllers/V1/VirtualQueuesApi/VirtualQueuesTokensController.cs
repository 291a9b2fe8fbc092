using FluentResults;
using FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Models.VirtualQueues;
using CalleNix.Extensions;
using CalleNix.Infra.Commons.Attributes;
using CalleNix.Domain.Commons.Exceptions;

namespace CalleNix.Controllers.V1.VirtualQueuesApi
{
    /// <summary>
    /// Only admins can fetch, create or delete virtual queue tokens.
    /// </summary>
    [Route("/api/v1/virtual-queues/tokens")]
    public class VirtualQueuesTokensController : Controller
    {
        #region Fields
        private readonly IVirtualQueuesTokenService service;
        private readonly AbstractValidator<VirtualQueuesTokenInput> validator;
        private readonly AbstractValidator<VirtualQueuesDeleteTokenInput> deleteInputValidator;
        #endregion

        #region .ctor
        public VirtualQueuesTokensController(
            IVirtualQueuesTokenService service,
            AbstractValidator<VirtualQueuesTokenInput> validator,
            AbstractValidator<VirtualQueuesDeleteTokenInput> deleteInputValidator)
        {
            this.service = service;
            this.validator = validator;
            this.deleteInputValidator = deleteInputValidator;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Get a valid cached token from TORRELIO Print Agent or generate a new one.
        /// </summary>
        /// <param name="input">An object that contains required params to fetch the token.</param>
        /// <param name="cToken">Cancellation token.</param>
        /// <returns>A <see cref="Result"/> that represents method execution with a <see cref="string"/> token in success situation.</returns>
        [HttpPost]
        [DisableRateLimiting]
        [Authorize(Roles = "Admin")]
        [AdminApi]
        public async Task<IActionResult> GetOrCreateNewToken([FromBody] VirtualQueuesTokenInput input, CancellationToken cToken)
        {
            var validationResult = await this.validator.ValidateAsync(input, cToken);
            if (!validationResult.IsValid)
                return this.ApiError(ErrorCodes.InvalidRequestBody, validationResult.ToString());

            var result = await this.service.GetOrCreateVirtualQueueToken(
                input.VirtualQueueId,
                input.CreateNewIfExpired,
                input.CreateNewIfDeleted,
                cToken);

            // A successful empty string is returned as 200 with that empty value. It is never
            // parsed as a JWT.
            if (result.IsSuccess && result.Value == string.Empty)
                return this.Ok(result.Value);

            if (result.IsFailed || !result.Value.TryParseJwt(out var jwt) || jwt == null)
                return this.ApiError(result);

            // This is the number of minutes until expiry, rounded. For example, a ValidTo 10 min
            // 40 s ahead gives 11. A ValidTo already past gives a negative number.
            var expireTime = Math.Round((jwt.ValidTo - DateTime.UtcNow).TotalMinutes);
            // The response carries the token under Value and the rounded minutes under Expiration.
            var resultObj = new
            {
                result.Value,
                Expiration = expireTime
            };

            return this.Ok(resultObj);
        }

        /// <summary>
        /// Delete a virtual queue access token.
        /// </summary>
        /// <param name="input">An object that contains required params to delete the token.</param>
        /// <param name="cToken">Cancellation token.</param>
        /// <returns>A <see cref="Result"/> that represents method execution.</returns>
        [HttpDelete]
        [DisableRateLimiting]
        [Authorize(Roles = "Admin")]
        [AdminApi]
        public async Task<IActionResult> DeleteToken([FromBody] VirtualQueuesDeleteTokenInput input, CancellationToken cToken)
        {
            var validationResult = await this.deleteInputValidator.ValidateAsync(input, cToken);
            if (!validationResult.IsValid)
                return this.ApiError(ErrorCodes.InvalidRequestBody, validationResult.ToString());

            // Only ErrorCodes.Success gives 200 with no body. The string in the result is not
            // sent.
            Result<string> result = await this.service.DeleteVirtualQueueToken(input.VirtualQueueId, cToken);
            return result.GetError() == ErrorCodes.Success
                ? this.Ok()
                : this.ApiError(result);
        }
        #endregion
    }
}
