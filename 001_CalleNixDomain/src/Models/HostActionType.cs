namespace CalleNix.Domain.Models;

/// <summary>
/// All manual and automatic actions that we need to perform.
/// </summary>
public enum HostActionType
{
    /// <summary>
    /// Zero is ApplySecureTag, not None, so an unset value requests a secure tag.
    /// </summary>
    ApplySecureTag = 0,
    ConvertToMono = 1,
    ConvertToDuplex = 2,
    AuditJob = 3,
    None = 4
}
