/*
 * Turns an unhandled exception, exposed through IExceptionHandlerPathFeature, into a 500 response
 * whose JSON body carries an error code, and logs the exception with the request path. The client
 * IP enricher is pushed onto the Serilog context for the whole handler, so the log entry carries
 * the IP.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Commons;
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Serilog.Context;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;

namespace CalleNix.Middlewares;

/// <summary>
/// Catch errors and write to the response
/// </summary>
public static class ErrorHandlerMiddleware
{
    public static async Task Handle(HttpContext context)
    {
        using (LogContext.Push(new ClientIpEnricher(context)))
        {
            // Set response
            context.Response.StatusCode = StatusCodes.Status500InternalServerError;
            context.Response.ContentType = "text/plain";
            // Obtener detalles del error
            var exceptionHandlerPathFeature = context.Features.Get<IExceptionHandlerPathFeature>();
            if (exceptionHandlerPathFeature?.Error != null)
            {

                ErrorCodes errorCode = ErrorCodes.Unknown;
                // The inner exception is preferred when there is one. For example, an Npgsql
                // exception wrapped inside another exception still maps to DatabaseError.
                var ex = exceptionHandlerPathFeature.Error?.InnerException ?? exceptionHandlerPathFeature.Error;
                if (ex != null)
                {
                    if (ex.Source == "Npgsql" || ex.Source == "DatabaseError")
                    {
                        errorCode = ErrorCodes.DatabaseError;// Database Error Code
                    }
                }
                var result = new ApiErrorResult { ErrorDescription = string.Empty, Result = errorCode };
                // Clearing drops the headers and the status already set, so the 500 status has to
                // be set again below.
                context.Response.Clear();
                context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                await context.Response.WriteAsJsonAsync(result);
                ServerLog.Error(exceptionHandlerPathFeature.Error, "{0}", exceptionHandlerPathFeature.Path);
                return;
            }
            // Without an exception feature, the body still reports Unknown, and the status is the
            // one set at the top.
            var result2 = new ApiErrorResult { ErrorDescription = string.Empty, Result = ErrorCodes.Unknown };
            await context.Response.WriteAsJsonAsync(result2);
        }
    }
}
