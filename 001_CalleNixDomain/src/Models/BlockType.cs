namespace CalleNix.Domain.Models;

/// <summary>
/// Type block execution.
/// </summary>
public enum BlockType
{
    /// <summary>
    /// NotBlocked is zero, the default, and it is distinct from None, which is 3.
    /// </summary>
    NotBlocked = 0,
    InsufficientQuotas = 1,
    BlockedByPolicy = 2,
    None = 3
}
