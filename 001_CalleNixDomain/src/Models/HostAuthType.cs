namespace CalleNix.Domain.Models;

/// <summary>
/// Enum of Authentication.
/// </summary>
public enum HostAuthType
{
    /// <summary>
    /// Zero is PIN, not None, so an unset value means PIN authentication.
    /// </summary>
    PIN = 0,
    UserPassword = 1,
    None = 2,
}
