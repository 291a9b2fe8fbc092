namespace CalleNix.Domain.Commons.Exceptions;

/// <summary>
/// Keys of the metadata that failed results carry; ErrorCodeExtensions reads the error code
/// under ErrorCode.
/// </summary>
public static class Metadatas
{
    public const string ErrorCode = "ErrorCode";
}
