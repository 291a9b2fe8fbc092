using CalleNix.Domain.Models.Settings;
using CalleNix.Infra.Commons.Attributes;
using Microsoft.AspNetCore.Builder;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Configuration;

namespace CalleNix.Middlewares;

public static class DisabledIfPublicServerMiddleware
{
    public static async Task Handle(HttpContext context, RequestDelegate next)
    {
        // Access endpoint information from the request in HttpContext
        var endpoint = context.GetEndpoint();

        // Get the ParameterAttribute applied to the endpoint
        var paramAttribute = endpoint?.Metadata?.GetMetadata<DisabledIfPublicServerAttribute>();

        // If the attribute exists and it's disabled, send the error to the user
        if (paramAttribute != null)
        {
            // The settings are read through the monitor on every request, so a reloaded
            // PublicAddress applies without a restart.
            var monitorAgentSettings = context.RequestServices.GetRequiredService<IOptionsMonitor<AgentSettings>>();
            // Any non-null PublicAddress marks this agent as a public server.
            if (monitorAgentSettings.CurrentValue.PublicAddress != null)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                await context.Response.WriteAsync("This API is disabled in public servers");
                return;
            }
        }
        await next(context);
    }
}
