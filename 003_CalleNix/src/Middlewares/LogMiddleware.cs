/*
 * Logs each request and its response at Debug level, with the client IP pushed into the log
 * context. When Debug is enabled, the request is logged first. The response body is then
 * redirected into a memory buffer so it can be read after the rest of the pipeline runs, copied
 * back to the real stream and logged with its status code. When Debug is off, the request passes
 * straight through to next.
 */
using Microsoft.AspNetCore.Http;
using Serilog;
using Serilog.Context;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Linq;
using CalleNix.Domain.Features.Loggers;
using Microsoft.AspNetCore.Builder;
using System.IO;
using Microsoft.AspNetCore.Http.Extensions;
using CalleNix.Infra.Commons.Attributes;

namespace CalleNix.Middlewares;

public static class LogMiddleware
{
    public static async Task Handle(HttpContext context, RequestDelegate next)
    {
        using (LogContext.Push(new ClientIpEnricher(context)))
        {
            // Solo guardamos logs si el nivel de log es debug
            if (Log.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                // Requests
                await LogRequest(context);

                // Error codes
                var originalResponseBody = context.Response.Body;
                using var newResponseBody = new MemoryStream();
                // The swap must happen before next runs so that every later write lands in the
                // buffer. The using declaration disposes the buffer when this block ends.
                context.Response.Body = newResponseBody;
                try
                {
                    await next(context);    // Error handler middleware catches
                }
                catch
                {
                    // On failure, whatever was already written is still logged and copied. The
                    // original stream is restored before rethrowing so the error handler writes to
                    // the real response.
                    await LogResponse(context, context.Response, originalResponseBody, newResponseBody);
                    context.Response.Body = originalResponseBody;
                    throw;
                }

                await LogResponse(context, context.Response, originalResponseBody, newResponseBody);
                context.Response.Body = originalResponseBody;
            }
            else
            {
                await next(context);
            }
        }
    }

    public static async Task LogResponse(HttpContext context, HttpResponse response, Stream originalResponseBody, MemoryStream newResponseBody)
    {
        newResponseBody.Seek(0, SeekOrigin.Begin);

        //Read the Response Body
        newResponseBody.Seek(0, SeekOrigin.Begin);
        // At this point response.Body is the buffer, because Handle swapped it in before calling
        // next.
        var responseBodyText = await new StreamReader(response.Body).ReadToEndAsync();

        //We need to read the response stream from the beginning...
        newResponseBody.Seek(0, SeekOrigin.Begin);
        
        // Copiar contenido al otro objeto de stream para poder leerlo
        await newResponseBody.CopyToAsync(originalResponseBody);

        // Guardar log
        ServerLog.Debug("Response: {0} {1}", context.Response.StatusCode.ToString(), responseBodyText);
    }
    public static async Task LogRequest(HttpContext context)
    {
        var endpoint = context.GetEndpoint();
        var paramAttribute = endpoint?.Metadata?.GetMetadata<ConfidentialAttribute>();
        if (paramAttribute is null)
        {
            var strBody = await GetBody(context);
            ServerLog.Debug("[{0}] {1} {2}{3} {4}",
                context.Connection.RemoteIpAddress?.ToString() ?? "Unknown IP",
                context.Request.Method,
                context.Request.Path,
                context.Request.QueryString.ToString(),
                strBody
                );
        }
        else
        {
            // Confidential endpoints leave both the body and the query string out of the log.
            ServerLog.Debug("[{0}] {1} {2} [CONFIDENTIAL]",
                context.Connection.RemoteIpAddress?.ToString() ?? "Unknown IP",
                context.Request.Method,
                context.Request.Path
                );
        }
    }

    public static async Task<string> GetBody(HttpContext context)
    {
        string str = "";
        // Buffering makes the body readable more than once. leaveOpen keeps the stream alive after
        // the reader is disposed, and resetting Position to 0 lets later stages read the body from
        // the start.
        context.Request.EnableBuffering();
        using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8, leaveOpen: true))
        { 
            str = await reader.ReadToEndAsync();
        }
        context.Request.Body.Position = 0;
        return str;
    }
}
