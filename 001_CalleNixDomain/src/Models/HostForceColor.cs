namespace CalleNix.Domain.Models;

/// <summary>
/// Job process policy force colors.
/// </summary>
public enum HostForceColor
{
    /// <summary>
    /// Zero is None, so an unset value forces no color mode.
    /// </summary>
    None = 0,
    ForceMono = 1,
    ForceColor = 2
}
