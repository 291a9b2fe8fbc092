namespace CalleNix.Domain.Models;

/// <summary>
/// Policies behavior.
/// </summary>
public enum HostPolicyBehavior
{
    /// <summary>
    /// Zero is Suggest, not None, so an unset behavior means Suggest.
    /// </summary>
    Suggest = 0,
    Ask = 1,
    Required = 2,
    RequiredAndNotice = 3,
    None = 4
}
