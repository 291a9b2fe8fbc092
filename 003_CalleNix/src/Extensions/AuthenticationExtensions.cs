/*
 * Registers JWT bearer authentication as the default scheme for both authenticating and
 * challenging requests. The signing key comes from a secret read through JwtSecretManager. Its
 * bytes are computed once, when this method runs, and captured by the options lambda.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using CalleNix.Infra.Authorization;
using CalleNix.Infra.Commons;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace CalleNix.Extensions;

[ExcludeFromCodeCoverage(Justification = "Não há sentido em testar a injeção de dependências e métodos do HostBuilder")]
public static class AuthenticationExtensions
{
    public static void ConfigureAuthentication(this IServiceCollection services)
    {
        JwtSecretManager secretManager = new(new FileAdapter(), new FileSystem());
        // The key is the secret's ASCII bytes, so a token validates only if the issuer signed it
        // with these exact bytes.
        byte[] key = Encoding.ASCII.GetBytes(secretManager.Secret);

        services.AddAuthentication(opts =>
        {
            opts.DefaultAuthenticateScheme = "Bearer";
            opts.DefaultChallengeScheme = "Bearer";
        })
        .AddJwtBearer(opts =>
        {
            // The key is supplied directly below, so no signing metadata is downloaded; this flag
            // only drops the HTTPS requirement for such downloads.
            opts.RequireHttpsMetadata = false;
            // A token is accepted only if it is signed with this key, carries an expiry that has
            // not passed, names this issuer and matches one of the listed audiences.
            opts.TokenValidationParameters = new TokenValidationParameters
            {
                IssuerSigningKey = new SymmetricSecurityKey(key),
                RequireExpirationTime = true,
                RequireSignedTokens = true,
                ValidateIssuer = true,
                ValidIssuer = "torrelio-print-agent",
                ValidateIssuerSigningKey = true,
                ValidateAudience = true,
                ValidAudiences = ["agent-api"],
                ValidateLifetime = true
            };
        });

    }
}
