using CalleNix.Infra.Commons.Attributes;
using Microsoft.AspNetCore.Builder;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using System.Runtime.InteropServices;
using Microsoft.AspNetCore.Mvc.Infrastructure;

namespace CalleNix.Middlewares;

public static class CupsOnlyMiddleware
{
    /// <summary>
    /// Endpoints marked CupsOnly are refused on Windows and pass through on every other platform.
    /// </summary>
    public static async Task Handle(HttpContext context, RequestDelegate next)
    {
        // Access endpoint information from the request in HttpContext
        var endpoint = context.GetEndpoint();

        // Get the ParameterAttribute applied to the endpoint
        var paramAttribute = endpoint?.Metadata?.GetMetadata<CupsOnlyAttribute>();

        // If the attribute exists and agent is installed on Windows, send the error to the user
        if (paramAttribute != null)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // This throws instead of writing a response, so the status and body are left to
                // the exception handling further up the pipeline.
                throw new NotSupportedException("This endpoint is not supported on Windows");
            }
        }
        await next(context);
    }
}
