namespace CalleNix.Domain.Models;

/// <summary>
/// Defines an allowance type for a given policy.
/// </summary>
public enum PolicyAllowance
{
    /// <summary>
    /// Zero is Allowed, so an unset allowance means Allowed.
    /// </summary>
    Allowed = 0,
    Notify = 1,
    Warning = 2,
    Denied = 3
}
