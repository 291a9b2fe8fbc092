/*
 * Registers and unregisters user stations on a virtual queue. Register, for VirtualQueue-role
 * tokens, validates the caller's claims, stamps the request's remote IP onto the input, validates
 * the input and checks the station's strong name against the ban list. Only after these checks
 * does it read the queue id, token id and public address claims and call the station service,
 * returning the service's string value as plain text on success. Unregister, for UserStation-role
 * tokens, takes both ids from the token alone and asks the service to remove the station.
 */
using FluentResults;
using FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Logging;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Models.VirtualQueues;
using CalleNix.Extensions;
using CalleNix.Infra.Commons.Attributes;
using CalleNix.Domain.Commons.Exceptions;
using System.Security.Claims;

namespace CalleNix.Controllers.V1.VirtualQueuesApi
{
    [Route("/api/v1/virtual-queues")]
    public class VirtualQueuesRegisterController : ControllerBase
    {
        #region Fields
        private readonly IUserStationService userStationService;
        private readonly IBannedUserStationService bannedUserStationService;
        /// <summary>
        /// Validates the caller's whole claim set before Register reads any individual claim.
        /// </summary>
        private readonly AbstractValidator<IEnumerable<Claim>> claimsValidator;
        private readonly AbstractValidator<RegisterUserStationInput> inputValidator;
        #endregion

        #region Constructors
        public VirtualQueuesRegisterController(
            IUserStationService userStationService,
            IBannedUserStationService bannedUserStationService,
            AbstractValidator<IEnumerable<Claim>> claimsValidator,
            AbstractValidator<RegisterUserStationInput> inputValidator)
        {
            this.userStationService = userStationService;
            this.bannedUserStationService = bannedUserStationService;
            this.claimsValidator = claimsValidator;
            this.inputValidator = inputValidator;
        }
        #endregion

        /// <summary>
        /// Register a new user station in TORRELIO Print Agent.
        /// </summary>
        /// <param name="input">An object that represents all required values for registering.</param>
        /// <param name="cToken">Cancellation token.</param>
        /// <returns>A <see cref="Result"/> that represents method execution.</returns>
        [HttpPost]
        [Route("register")]
        [EnableRateLimiting("public-api")]
        [PublicApi]
        [Authorize(Roles = "VirtualQueue")]
        public async Task<IActionResult> Register([FromBody] RegisterUserStationInput input, CancellationToken cToken)
        {
            #region Validations & Checkings

            var claimsValidationResult = await this.claimsValidator.ValidateAsync(HttpContext.User.Claims, cToken);
            if (!claimsValidationResult.IsValid)
                return this.ApiError(ErrorCodes.InvalidToken, claimsValidationResult.ToString());

            // Set before input validation, so the validator checks the address the request
            // actually came from; any StationIpAddress sent in the body is overwritten.
            input.StationIpAddress = HttpContext.Connection.RemoteIpAddress.ToString();

            var inputValidationResult = await this.inputValidator.ValidateAsync(input, cToken);
            if (!inputValidationResult.IsValid)
                return this.ApiError(ErrorCodes.InvalidRequestBody, inputValidationResult.ToString());

            // The ban check is keyed on the strong name. A failed result goes to ApiError
            // unchanged, so the service's error code reaches the caller.
            var verifyResult = await this.bannedUserStationService.VerifyBan(input.StrongName,cToken);
            if (verifyResult.IsFailed)
                return this.ApiError(verifyResult);

            #endregion

            // These claims are read after the claims validator has accepted the set. First throws
            // if a claim is missing, and Guid.Parse throws on a value that is not a GUID.
            var claims = new VirtualQueueClaims
            {
                VirtualQueueId = Guid.Parse(HttpContext.User.Claims.First(c => c.Type == "VirtualQueueId").Value),
                TokenId = Guid.Parse(HttpContext.User.Claims.First(c => c.Type == "TokenId").Value),
                PublicAddress = HttpContext.User.Claims.First(c => c.Type == "PublicAddress").Value,
            };

            // Call service process
            var result = await this.userStationService.RegisterStation(input.StrongName, input.HostName, input.StationIpAddress, claims, cToken);
            // On success the service's string value is written verbatim as text/plain; any other
            // error code goes through ApiError.
            return result.GetError() == ErrorCodes.Success
                ? Content(result.Value, "text/plain")
                : this.ApiError(result);
        }

        /// <summary>
        /// Unregister a user station from TORRELIO Print Agent server.
        /// </summary>
        /// <param name="cToken">Cancellation token.</param>
        /// <returns>A <see cref="Result"/> that represents method execution.</returns>
        [HttpPost]
        [Route("unregister")]
        [EnableRateLimiting("public-api")]
        [VerifyBannedStations]
        [PublicApi]
        [Authorize(Roles = "UserStation")]
        public async Task<IActionResult> Unregister(CancellationToken cToken)
        {
            // FirstOrDefault yields null for a missing claim, and the combined check below turns
            // that into InvalidToken instead of an exception.
            var virtualQueueIdClaim = this.HttpContext.User.Claims.FirstOrDefault(c => c.Type == "VirtualQueueId");
            var userStationIdClaim = this.HttpContext.User.Claims.FirstOrDefault(c => c.Type == "UserStationId");
            // The order matters. The null checks run before .Value is read, and both parsed ids
            // are definitely assigned only when none of the conditions triggers the early return.
            if (virtualQueueIdClaim == null || userStationIdClaim == null ||
                !Guid.TryParse(virtualQueueIdClaim.Value, out var virtualQueueId) ||
                !Guid.TryParse(userStationIdClaim.Value, out var userStationId))
                return this.ApiError(ErrorCodes.InvalidToken);

            // The endpoint takes no body; both ids passed to the service come from the caller's
            // token.
            var result = await userStationService.UnregisterStation(userStationId, virtualQueueId, cToken);
            return result.GetError() == ErrorCodes.Success
                ? Ok()
                : this.ApiError(result);
        }
    }
}
