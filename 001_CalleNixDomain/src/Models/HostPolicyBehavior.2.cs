namespace CalleNix.Domain.Models;
/// <summary>
/// Defines an appropriate behavior for popups / text messages sent to user's client side.
/// </summary>
public enum HostPolicyBehavior
{
    /// <summary>
    /// Suggest conversion to user (with a x seconds timer)
    /// </summary>
    Suggest = 0,
    /// <summary>
    /// Ask for job convertion (with a x seconds timer)
    /// </summary>
    Ask = 1,
    /// <summary>
    /// Convert whether he wants to or not (with a x seconds timer)
    /// </summary>
    Required = 2,
    /// <summary>
    /// Same as required but send notice text too
    /// </summary>
    RequiredAndNotice = 3,
    /// <summary>
    /// Didn't map in original docs but it's needed
    /// </summary>
    None = 4,
}
