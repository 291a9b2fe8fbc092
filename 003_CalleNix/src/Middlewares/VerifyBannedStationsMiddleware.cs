/*
 * Rejects requests from banned user stations. Negotiation on the public pop-ups hub is checked
 * from a JWT parsed out of the raw Authorization header, while endpoints marked
 * VerifyBannedStations are checked from the claims in context.User. Both paths read the
 * UserStationId claim as a Guid and ask IBannedUserStationService.VerifyBan, and a failed result
 * becomes a 401 whose body is a JSON ApiErrorResult.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Infra.Commons.Attributes;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using CalleNix.Domain.Commons.Services;
using Microsoft.AspNetCore.Builder;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using System.Linq;
using CalleNix.Domain.Models;
using System.Text.Json;

namespace CalleNix.Middlewares;

public static class VerifyBannedStationsMiddleware
{
    /// <summary>
    /// Only the negotiate request of the public hub, and paths below it, go through the header
    /// check.
    /// </summary>
    static readonly PathString publicPopUpsPath = new PathString($"/{ServiceDefaults.PublicPopUpsHubPath}/negotiate");

    public static async Task Handle(HttpContext context, RequestDelegate next)
    {
        // Public POPUPS negotiation must come from an authorized station
        if (context.Request.Path.StartsWithSegments(publicPopUpsPath) && !await AuthorizePublicPopUpsHub(context)) return;

        // Get the ParameterAttribute applied to the endpoint
        var attribute = context.GetEndpoint()?.Metadata?.GetMetadata<VerifyBannedStationsAttribute>();
        if (attribute != null)
        {
            // Validate id claim
            var claim = context.User.Claims.FirstOrDefault(c => c.Type == "UserStationId");
            // A missing claim, or one that is not a Guid, gives InvalidToken.
            if (claim is null || !Guid.TryParse(claim.Value, out var id))
            {
                context.Response.Clear();
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                await context.Response.WriteAsync(GetApiError(ErrorCodes.InvalidToken));
                return;
            }

            // Verify ban
            var service = context.RequestServices.GetRequiredService<IBannedUserStationService>();
            var isBanned = await service.VerifyBan(id, context.RequestAborted);
            // A failed result carries its own error code, which is written back to the client.
            if (!isBanned.IsSuccess)
            {
                context.Response.Clear();
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                await context.Response.WriteAsync(GetApiError(isBanned.GetError()));
                return;
            }
        }
        await next(context);
    }

    // Validar si el cliente es POPUP autentico
    private static async Task<bool> AuthorizePublicPopUpsHub(HttpContext context)
    {
        // Validar JWT
        string authorization = context.Request.Headers["Authorization"];
        if (authorization != null && authorization.StartsWith("Bearer"))
        {
            // Validate JWT
            var jwt = authorization.Substring(7);
            JwtSecurityToken token = null;
            // A token that fails to parse, a missing claim or a claim that is not a Guid makes
            // this return false without writing any response.
            if (!jwt.TryParseJwt(out token)) return false;

            // Validate id claim
            var claim = token.Claims.FirstOrDefault(c => c.Type == "UserStationId");
            if (claim is null || !Guid.TryParse(claim.Value, out var id)) return false;

            // Verify ban
            var service = context.RequestServices.GetRequiredService<IBannedUserStationService>();
            var isBanned = await service.VerifyBan(id, context.RequestAborted);
            if (!isBanned.IsSuccess)
            {
                context.Response.Clear();
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                await context.Response.WriteAsync(GetApiError(isBanned.GetError()));
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Serialized with default options, so property names keep their declared casing.
    /// </summary>
    private static string GetApiError(ErrorCodes errorCode) => JsonSerializer.Serialize(new ApiErrorResult{ 
        ErrorDescription = String.Empty, Result = errorCode });
}
