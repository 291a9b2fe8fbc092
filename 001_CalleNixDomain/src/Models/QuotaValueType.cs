namespace CalleNix.Domain.Models;

/// <summary>
/// Quota value type (page, page per  color, cost).
/// </summary>
public enum QuotaValueType
{
    /// <summary>
    /// Zero is None, so an unset quota type means None.
    /// </summary>
    None = 0,
    Page = 1,
    PagesMonoColor = 2,
    Cost = 3
}
