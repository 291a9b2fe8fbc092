namespace CalleNix.Domain.Models;

/// <summary>
/// Job print accounting target.
/// </summary>
public enum BillingTarget
{
    /// <summary>
    /// Zero is None, so an unset billing target means None.
    /// </summary>
    None = 0,
    Private = 1,
    Corporate = 2
}
