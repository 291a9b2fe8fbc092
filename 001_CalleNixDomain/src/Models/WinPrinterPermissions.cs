namespace CalleNix.Domain.Models;

/// <summary>
/// Defines windows printer access permissions.
/// </summary>
[Flags]
public enum WinPrinterPermissions
{
    /// <summary>
    /// These are flags with no zero member, so Administer | Use is 12.
    /// </summary>
    Administer = 4,
    Use = 8
}
