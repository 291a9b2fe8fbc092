namespace CalleNix.Domain.Models;

/// <summary>
/// Agent backend types.
/// </summary>
public enum PrintSystem
{
    /// <summary>
    /// Zero is Cups, not Unknown, so an unset value reads as Cups.
    /// </summary>
    Cups = 0,
    WinSpool = 1,
    Unknown = 2
}
