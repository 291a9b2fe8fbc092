using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Infra.Commons.Attributes;
using Microsoft.AspNetCore.Builder;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Http.Features;
using CalleNix.Domain.Models.Settings;

namespace CalleNix.Middlewares;

public static class UploadSizeMiddleware
{
    public static async Task Handle(HttpContext context, RequestDelegate next)
    {
        // Access endpoint information from the request in HttpContext
        var endpoint = context.GetEndpoint();

        // Get the ParameterAttribute applied to the endpoint
        var paramAttribute = endpoint?.Metadata?.GetMetadata<MaxUploadSizeAttribute>();

        // If the attribute exists, the setting is applied
        if (paramAttribute != null)
        {
            var monitorAgentSettings = context.RequestServices.GetRequiredService<IOptionsMonitor<AgentSettings>>();
            // MaxUploadSize is in megabytes. For example, 10 gives 10485760 bytes. It must stay at
            // or below 2047 for the product to fit in an int.
            int _maxUploadSize = monitorAgentSettings.CurrentValue.MaxUploadSize * 1048576;   // Convert MB to bytes
            var maxRequestBodySizeFeature = context.Features.Get<IHttpMaxRequestBodySizeFeature>();
            // This must run before anything reads the request body, because Kestrel makes this
            // limit read-only once reading has started.
            maxRequestBodySizeFeature.MaxRequestBodySize = _maxUploadSize;
        }
        await next(context);
    }
}
