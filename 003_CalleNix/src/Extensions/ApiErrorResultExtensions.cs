/*
 * Turns either an explicit error code or the error carried by a FluentResults Result or Result<T>
 * into an HTTP 400 response whose body is an ApiErrorResult. Every overload builds the same body
 * shape and passes it to the controller's BadRequest. The Result overloads take both the code and
 * the text from the GetError and GetErrorMessage extensions.
 */
using FluentResults;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;
using Microsoft.AspNetCore.Mvc;
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Extensions;

[ExcludeFromCodeCoverage(Justification = "Não há sentido em testar a injeção de dependências e métodos do HostBuilder")]
public static class ApiErrorResultExtensions
{
    /// <summary>
    /// The description defaults to an empty string, so callers may send only a code.
    /// </summary>
    public static IActionResult ApiError(this ControllerBase cbase, ErrorCodes result, string errorDescription = "")
    {
        ApiErrorResult apiResult = new()
        {
            ErrorDescription = errorDescription,
            Result = result
        };

        return cbase.BadRequest(apiResult);
    }

    public static IActionResult ApiError(this ControllerBase cbase, Result result)
    {
        ApiErrorResult apiResult = new()
        {
            ErrorDescription = result.GetErrorMessage(),
            Result = result.GetError()
        };

        return cbase.BadRequest(apiResult);
    }

    public static IActionResult ApiError<T>(this ControllerBase cbase, Result<T> result)
    {
        ApiErrorResult apiResult = new()
        {
            ErrorDescription = result.GetErrorMessage(),
            Result = result.GetError()
        };

        return cbase.BadRequest(apiResult);
    }
}
