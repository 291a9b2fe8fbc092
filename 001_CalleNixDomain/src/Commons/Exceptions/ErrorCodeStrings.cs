/*
 * Constant key names for an error code and an error message.
 */
namespace CalleNix.Domain.Commons.Exceptions;

public struct ErrorCodeStrings
{
    public const string ErrorCodeKey = "ErrorCode";
    public const string ErrorMessageKey = "ErrorMessage";
}
