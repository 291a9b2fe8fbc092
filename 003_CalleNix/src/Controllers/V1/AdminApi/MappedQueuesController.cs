/*
 * Provides admin-only endpoints at the absolute route /api/v1/admin/mapped-queues. They map a
 * virtual queue described by a token in the request body, unmap one by its id, and list the
 * existing mappings. Adding a mapping runs its checks in a fixed order: body validation, token
 * parsing, expiry, then claim validation. Only after these does it read the PublicAddress and
 * VirtualQueueId claims and call the mapped-queues service. Removing and listing go straight to
 * the service.
 */
using FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Models.VirtualQueues;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Extensions;
using CalleNix.Infra.Commons.Attributes;
using System.Security.Claims;

namespace CalleNix.Controllers.V1.AdminApi;

[Route("/api/v1/admin/mapped-queues")]
[DisableRateLimiting]
public class MappedQueuesController : ControllerBase
{
    private readonly AbstractValidator<IEnumerable<Claim>> claimsValidator;
    private readonly AbstractValidator<AddMappedQueueInput> validator;
    private readonly IMappedQueuesService mappedQueuesService;
    
    public MappedQueuesController(
        AbstractValidator<IEnumerable<Claim>> claimsValidator,
        AbstractValidator<AddMappedQueueInput> validator,
        IMappedQueuesService mappedQueuesService)
    {
        this.claimsValidator = claimsValidator;
        this.validator = validator;
        this.mappedQueuesService = mappedQueuesService;
    }

    [HttpPost]
    [AdminApiAttribute]
    [Authorize(Roles = "Admin")]
    public async Task<IActionResult> AddMappedQueue([FromBody] AddMappedQueueInput input,
                                                    CancellationToken cToken)
    {
        var validation = await this.validator.ValidateAsync(input, cToken);
        if (!validation.IsValid)
            return this.ApiError(Domain.Commons.Exceptions.ErrorCodes.InvalidRequestBody, validation.ToString());

        // A token that does not parse ends the request with InvalidToken and an empty message.
        if (!JwtTokenExtensions.TryParseJwt(input.VirtualQueueToken, out var jwt))
            return this.ApiError(Domain.Commons.Exceptions.ErrorCodes.InvalidToken, string.Empty);

        // Expiration is compared in Unix seconds, and a token expiring exactly now counts as
        // expired. For example, with Expiration 1000 and the clock at 1000 seconds, hasExpired is
        // true.
        var hasExpired = jwt.Payload.Expiration <= DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (hasExpired)
            return this.ApiError(Domain.Commons.Exceptions.ErrorCodes.VirtualQueueExpiredToken, string.Empty);

        // Claim validation runs before the First calls below, which throw if a claim is missing,
        // and before Guid.Parse, which throws on a value that is not a GUID.
        var jwtClaimValidation = await claimsValidator.ValidateAsync(jwt.Claims, cToken);
        if (!jwtClaimValidation.IsValid)
            return this.ApiError(Domain.Commons.Exceptions.ErrorCodes.InvalidToken, jwtClaimValidation.ToString());

        // Claim types are matched with case-sensitive ordinal Equals. If a claim type appears more
        // than once, First takes the earliest one.
        var publicAddress = jwt.Claims.First(c => c.Type.Equals("PublicAddress")).Value;
        var virtualQueueId = jwt.Claims.First(c => c.Type.Equals("VirtualQueueId")).Value;

        var result = await mappedQueuesService.MapVirtualQueue(input, publicAddress, Guid.Parse(virtualQueueId), cToken);

        return result.GetError() == Domain.Commons.Exceptions.ErrorCodes.Success
            ? this.Ok()
            : this.ApiError(result);
    }

    [HttpDelete]
    [AdminApiAttribute]
    [Authorize(Roles = "Admin")]
    public async Task<IActionResult> DeleteMappedQueue([FromQuery] Guid virtualQueueId,
                                                       CancellationToken cToken)
    {
        // The id from the query string goes straight to the service with no check in the
        // controller.
        var result = await this.mappedQueuesService.UnmapVirtualQueue(virtualQueueId, cToken);

        return result.GetError() == Domain.Commons.Exceptions.ErrorCodes.Success
            ? this.Ok()
            : this.ApiError(result);
    }

    [HttpGet]
    [AdminApiAttribute]
    [Authorize(Roles = "Admin")]
    public async Task<IActionResult> GetMappedQueues(CancellationToken cToken)
    {
        // The list is returned with 200 as given, and unlike the other actions there is no
        // error-code check.
        var result = await this.mappedQueuesService.GetAll(cToken);

        return this.Ok(result);
    }
}
