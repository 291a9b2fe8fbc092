/*
 * Restricts which endpoints can be reached on which local port. SignalR hub paths are settled
 * first, by path prefix. Endpoints marked AdminApi or PublicApi must then arrive on the admin or
 * public HTTPS port, and every other endpoint must arrive on the main HTTP or HTTPS port. Rejected
 * requests get a plain 401 and never reach next.
 */
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Infra.Commons.Attributes;
using Microsoft.AspNetCore.Builder;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using System.Runtime.InteropServices;

namespace CalleNix.Middlewares;

public static class PortControlMiddleware
{
    static string popupsPath { get => "/" + ServiceDefaults.PopUpsHubPath; }
    static string publicPopupsPath { get => "/" + ServiceDefaults.PublicPopUpsHubPath; }

    public static async Task Handle(HttpContext context, RequestDelegate next)
    {
        // Negociación del protocolo SingalR, ignorar
        var negotiate = await HandleSignalRHubNegotiate(context, next);
        // True means the hub request was already forwarded or rejected, so nothing else may run
        // here.
        if (negotiate) return;

        // Access endpoint information from the request in HttpContext
        var endpoint = context.GetEndpoint();

        // Get the ParameterAttribute applied to the endpoint
        var adminApiAttribute = endpoint?.Metadata?.GetMetadata<AdminApiAttribute>();
        if (adminApiAttribute != null && context.Connection.LocalPort != ServiceDefaults.CalleNixAdminPortHttps)
        {
            await WriteUnauthorizedResponse(context);
            return;
        }

        // Get the ParameterAttribute applied to the endpoint
        var publicApiAttribute = endpoint?.Metadata?.GetMetadata<PublicApiAttribute>();
        if (publicApiAttribute != null && context.Connection.LocalPort != ServiceDefaults.CalleNixPublicPortHttps)
        {
            await WriteUnauthorizedResponse(context);
            return;
        }

        // Verify if the request comes from a whitelisted port
        bool whitelisted = context.Connection.LocalPort == ServiceDefaults.CalleNixPortHttp ||
                context.Connection.LocalPort == ServiceDefaults.CalleNixPortHttps;
        // Outside Windows, a local port of 0 also counts as whitelisted.
        if (!whitelisted) whitelisted = !RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && context.Connection.LocalPort == 0;
        
        // If none of the flags are active, invalidate the request
        if (publicApiAttribute == null && adminApiAttribute == null && !whitelisted)
        {
            await WriteUnauthorizedResponse(context);
            return;
        }

        await next(context);
    }

    private static async Task<bool> HandleSignalRHubNegotiate(HttpContext context, RequestDelegate next)
    {
        // StartsWithSegments matches the hub path and its sub-paths such as negotiate, but not a
        // longer segment that shares the prefix. The private hub is served only on the main HTTPS
        // port.
        if (context.Request.Path.StartsWithSegments(popupsPath))
        {
            if (context.Connection.LocalPort == ServiceDefaults.CalleNixPortHttps)
            {
                await next(context);
            }
            else
            {
                await WriteUnauthorizedResponse(context);
            }
            return true;
        }
        if (context.Request.Path.StartsWithSegments(publicPopupsPath))
        {
            if (context.Connection.LocalPort == ServiceDefaults.CalleNixPublicPortHttps)
            {
                await next(context);
            }
            else
            {
                await WriteUnauthorizedResponse(context);
            }
            return true;
        }
        return false;
    }
    private static async Task WriteUnauthorizedResponse(HttpContext context)
    {
        // Clear discards headers and any status set earlier, so only this 401 and its text remain.
        context.Response.Clear();
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        await context.Response.WriteAsync("Unauthorized");
    }
}
