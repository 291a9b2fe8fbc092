/*
 * Issues an admin token by passing two claims, a fresh random GUID as the name and the role
 * "Admin", to the JWT factory together with the "agent-api" argument.
 */
using CalleNix.Domain.Authorization;
using CalleNix.Domain.Commons.Services;
using System.Security.Claims;

namespace CalleNix.Application.Services;

public class AdminTokenService : IAdminTokenService
{
    private readonly IJwtTokenFactory jwtTokenFactory;

    public AdminTokenService(IJwtTokenFactory jwtTokenFactory)
    {
        this.jwtTokenFactory = jwtTokenFactory;
    }

    public string GetAdminToken()
    {
        var tokenClaims = new List<Claim>
        {
            new Claim(ClaimTypes.Name, Guid.NewGuid().ToString()),
            new Claim(ClaimTypes.Role, "Admin"),
        };
        // Expiry is a hundred years past the current UTC time, so in practice each token never
        // lapses.
        var tokenStr = jwtTokenFactory.CreateBase64JwtToken(tokenClaims, "agent-api", DateTime.UtcNow.AddYears(100));
        return tokenStr;
    }

}
