namespace CalleNix.Domain.Models;

/// <summary>
/// Alert icon types.
/// </summary>
public enum AlertMessageIcon
{
    /// <summary>
    /// Zero is Notify, so an unset icon value shows as Notify.
    /// </summary>
    Notify = 0,
    Warning = 1,
    Block = 2
}
