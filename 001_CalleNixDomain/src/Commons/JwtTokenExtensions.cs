/*
 * Decodes a compact JWT string without checking its signature or lifetime; any exception from the
 * constructor gives false and a null token.
 */
using System.IdentityModel.Tokens.Jwt;

namespace CalleNix.Domain.Commons;

public static class JwtTokenExtensions
{
    public static bool TryParseJwt(this string token, out JwtSecurityToken jwt)
    {
        try
        {
            jwt = new JwtSecurityToken(token);
            return true;
        }
        catch (Exception)
        {
            // ignored
        }

        jwt = null;
        return false;
    }
}
