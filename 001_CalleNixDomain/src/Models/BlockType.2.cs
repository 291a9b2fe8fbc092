namespace CalleNix.Domain.Models;

public enum BlockType
{
    /// <summary>
    /// NotBlocked and None are separate values.
    /// </summary>
    NotBlocked,
    InsufficientQuotas,
    BlockedByPolicy,
    /// <summary>
    /// old: STtNone
    /// </summary>
    None,
}
