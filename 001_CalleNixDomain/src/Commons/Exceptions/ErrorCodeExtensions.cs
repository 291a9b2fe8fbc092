/*
 * Reads an error code or message out of a FluentResults result, in generic and non-generic forms
 * with identical logic. Only the first reason's metadata is consulted.
 */
using System.Dynamic;

namespace CalleNix.Domain.Commons.Exceptions;

public static class ErrorCodeExtensions
{
    /// <summary>
    /// Success when not failed; Unknown when there are no reasons or the first lacks "ErrorCode",
    /// even if a later reason has one. The cast throws InvalidCastException for a stored value of
    /// another type, such as a string.
    /// </summary>
    public static ErrorCodes GetError<T>(this FluentResults.Result<T> reasons)
    {
        if (!reasons.IsFailed)
        {
            return ErrorCodes.Success;
        }

        if (reasons.Reasons.Count == 0 || !reasons.Reasons[0].Metadata.ContainsKey("ErrorCode"))
        {
            return ErrorCodes.Unknown;
        }

        return (ErrorCodes)reasons.Reasons[0].Metadata["ErrorCode"];
    }

    public static ErrorCodes GetError(this FluentResults.Result reasons)
    {
        if (!reasons.IsFailed)
        {
            return ErrorCodes.Success;
        }

        if (reasons.Reasons.Count == 0 || !reasons.Reasons[0].Metadata.ContainsKey("ErrorCode"))
        {
            return ErrorCodes.Unknown;
        }

        return (ErrorCodes)reasons.Reasons[0].Metadata["ErrorCode"];
    }

    /// <summary>
    /// Returns an empty string, not null, for success or a missing "ErrorMessage" entry.
    /// </summary>
    public static string GetErrorMessage<T>(this FluentResults.Result<T> reasons)
    {
        if (!reasons.IsFailed || reasons.Reasons.Count == 0 || !reasons.Reasons[0].Metadata.ContainsKey("ErrorMessage"))
        {
            return "";
        }

        return (string)reasons.Reasons[0].Metadata["ErrorMessage"];
    }

    public static string GetErrorMessage(this FluentResults.Result reasons)
    {
        if (!reasons.IsFailed || reasons.Reasons.Count == 0 || !reasons.Reasons[0].Metadata.ContainsKey("ErrorMessage"))
        {
            return "";
        }

        return (string)reasons.Reasons[0].Metadata["ErrorMessage"];
    }
}
