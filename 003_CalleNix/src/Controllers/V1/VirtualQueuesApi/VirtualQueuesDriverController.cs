/*
 * Returns the driver of the virtual queue tied to the caller's token, for callers in the
 * VirtualQueue role on the public API with per-IP rate limiting. The queue id never comes from the
 * request itself. The claims are validated, the VirtualQueueId claim is parsed, and the service's
 * value is returned as text/plain or mapped to an API error.
 */
using FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Services;
using CalleNix.Extensions;
using CalleNix.Infra.Commons.Attributes;
using System.Security.Claims;

namespace CalleNix.Controllers.V1.VirtualQueuesApi
{
    /// <summary>
    /// Controlador responsável por operações relacionadas à virtual queue.
    /// </summary>
    [Route("/api/v1/virtual-queues")]
    [ApiController]
    public class VirtualQueuesDriverController : ControllerBase
    {
        private readonly IVirtualQueuesDriverService virtualQueueDriverService;
        private readonly AbstractValidator<IEnumerable<Claim>> claimsValidator;


        public VirtualQueuesDriverController(IVirtualQueuesDriverService virtualQueueDriverService, AbstractValidator<IEnumerable<Claim>> claimsValidator)
        {
            this.virtualQueueDriverService = virtualQueueDriverService;
            this.claimsValidator = claimsValidator;
        }

        [HttpGet]
        [Route("driver")]
        [EnableRateLimiting("public-api")]
        [Authorize(Roles = "VirtualQueue")]
        [PublicApi]
        public async Task<IActionResult> GetVirtualQueueDriver(CancellationToken cToken)
        {
            var validation = await claimsValidator.ValidateAsync(HttpContext.User.Claims, cToken);
            if (!validation.IsValid)
            {
                return this.ApiError(ErrorCodes.InvalidRequestBody, validation.ToString());
            }

            // The null-forgiving access and Guid.Parse depend on the claims validator rejecting
            // claim sets that lack a parseable VirtualQueueId claim. A missing or malformed claim
            // that passed validation would throw here.
            var virtualQueueIdClaim = HttpContext.User.Claims.FirstOrDefault(c => c.Type == "VirtualQueueId");
            var virtualQueueId = Guid.Parse(virtualQueueIdClaim!.Value);

            var result = await virtualQueueDriverService.GetVirtualQueueDriver(virtualQueueId, cToken);

            return result.GetError() switch
            {
                ErrorCodes.Success => Content(result.Value, "text/plain"),
                _ => this.ApiError(result)
            };
        }
    }
}
