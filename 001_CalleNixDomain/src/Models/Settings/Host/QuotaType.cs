namespace CalleNix.Domain.Models.Settings.Host;

public enum QuotaType
{
    /// <summary>
    /// Scope that a quota applies to.
    /// </summary>
    None,
    /// <summary>
    /// For all printers
    /// </summary>
    Printer,
    /// <summary>
    /// Specific user quota
    /// </summary>
    User,
    /// <summary>
    /// Seems to be unused
    /// </summary>
    Shared,
    /// <summary>
    /// Quota kept per user by the host and shown to the user through the quota viewer
    /// </summary>
    FileBaseQuota
}
