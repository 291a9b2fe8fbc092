/*
 * Host action kinds. None comes last at 4, so default(HostActionType) is ApplySecureTag, not None.
 */
namespace CalleNix.Domain.Models;

public enum HostActionType
{
    ApplySecureTag,
    ConvertToMono,
    ConvertToDuplex,
    AuditJob,
    None,
}
