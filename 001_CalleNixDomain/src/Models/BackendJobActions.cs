namespace CalleNix.Domain.Models;

/// <summary>
/// Job action should be defined in backend conditional.
/// </summary>
public enum BackendJobActions
{
    /// <summary>
    /// Zero is Continue, so an unset action value means Continue.
    /// </summary>
    Continue = 0,
    Cancel = 1,
    Release = 2,
    DoNothing = 3,
    RedirectToWindows = 4
}
