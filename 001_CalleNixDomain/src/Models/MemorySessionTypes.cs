namespace CalleNix.Domain.Models;

/// <summary>
/// Defines the open app memory mode - exclusive or inlcusive.
/// </summary>
public enum MemorySessionTypes
{
    /// <summary>
    /// Zero is Exclude, so an unset session type means Exclude.
    /// </summary>
    Exclude = 0,
    Include = 1,
}
