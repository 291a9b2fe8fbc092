namespace CalleNix.Domain.Models;

/// <summary>
/// Deifnes windows server spool user access permissions.
/// </summary>
[Flags]
public enum WinPrintServerPermissions
{
    /// <summary>
    /// These are flags with no zero member, so Administer | Use is 3.
    /// </summary>
    Administer = 1,
    Use = 2
}
