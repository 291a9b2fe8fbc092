/*
 * Contract for turning claims, an audience and an expiry time into a token string.
 */
namespace CalleNix.Domain.Authorization;

using System.Security.Claims;

public interface IJwtTokenFactory
{
    string CreateBase64JwtToken(List<Claim> claims, string audience, DateTime expireTime);
}
