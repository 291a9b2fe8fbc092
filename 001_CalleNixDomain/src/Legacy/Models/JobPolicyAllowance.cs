namespace CalleNix.Domain.Legacy.Models;

public enum JobPolicyAllowance
{
    /// <summary>
    /// Values start at 1 and are not in the same order as PolicyAllowance, so convert by name, not
    /// by number.
    /// </summary>
    ALLOWED = 1,
    /// <summary>
    /// It's not an error, it's to continue job processing (old warning,notify)
    /// </summary>
    WARNING = 2,
    DENIED = 3,
    NOTIFY = 4,
}
