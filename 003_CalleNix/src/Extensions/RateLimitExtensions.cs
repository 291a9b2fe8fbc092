/*
 * Sets up ASP.NET Core rate limiting. A rejected request gets a 429 and a warning log with the
 * client IP. The named public-api policy applies a fixed window per remote IP, using limits from
 * AgentSettings.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Models.Settings;
using Serilog;
using System.Net;
using System.Threading.RateLimiting;

namespace CalleNix.Extensions
{
    public static class RateLimitExtensions
    {
        public static void Configure(RateLimiterOptions opts)
        {
            opts.RejectionStatusCode = StatusCodes.Status429TooManyRequests;

            opts.OnRejected = (context, cancellationToken) =>
            {
                Log.Warning("[{0}] IP has been blocked by the rate limiter", context.HttpContext.Connection.RemoteIpAddress);
                return ValueTask.CompletedTask;
            };

            // Every request maps to the same loopback key with no limiter, so limits apply only on
            // endpoints that opt into public-api.
            opts.GlobalLimiter = PartitionedRateLimiter.Create<HttpContext, IPAddress>(context =>
                RateLimitPartition.GetNoLimiter(IPAddress.Loopback)
            );

            opts.AddPolicy("public-api", context =>
            {
                var remoteIpAddress = context.Connection.RemoteIpAddress!;

                Log.Verbose("[{0}] Checking rate limit", remoteIpAddress);

                var agentSettings = context.RequestServices.GetRequiredService<IOptionsMonitor<AgentSettings>>();

                // For example, RateLimitMaxRequestsPerIp 10 and RateLimitWindow 60 let each IP
                // make 10 requests per 60-second window, and the eleventh request is rejected.
                return RateLimitPartition.GetFixedWindowLimiter(remoteIpAddress, _ =>
                    new FixedWindowRateLimiterOptions
                    {
                        PermitLimit = agentSettings.CurrentValue.RateLimitMaxRequestsPerIp,
                        Window = TimeSpan.FromSeconds(agentSettings.CurrentValue.RateLimitWindow)
                    });
            });
        }
    }
}
