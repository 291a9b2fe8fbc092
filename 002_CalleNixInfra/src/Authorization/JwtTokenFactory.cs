/*
 * Builds signed JWT strings from caller claims, audience and expiry, signing each one with
 * HMAC-SHA256 over the secret held by the secret manager.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using CalleNix.Domain.Authorization;

namespace CalleNix.Infra.Authorization;

public class JwtTokenFactory : IJwtTokenFactory
{
    private readonly IJwtSecretManager secretManager;
    
    public JwtTokenFactory(IJwtSecretManager secretManager)
    {
        this.secretManager = secretManager;
    }

    public string CreateBase64JwtToken(List<Claim> claims, string audience, DateTime expireTime)
    {
        var tokenHandler = new JwtSecurityTokenHandler();
        // The key bytes are the ASCII bytes of the Base64 secret text, so the same secret file
        // always yields the same signing key.
        var key = Encoding.ASCII.GetBytes(secretManager.Secret);
        
        var tokenDescriptor = new SecurityTokenDescriptor()
        {
            Subject = new ClaimsIdentity(claims),
            Expires = expireTime,
            Issuer = "torrelio-print-agent",
            Audience = audience,
            SigningCredentials = new SigningCredentials(
                new SymmetricSecurityKey(key),
                "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256"
            )
        };
        
        // CreateToken builds the token object and WriteToken serialises it to the compact
        // header.payload.signature form.
        var token = tokenHandler.CreateToken(tokenDescriptor);
        return tokenHandler.WriteToken(token);
    }
}
