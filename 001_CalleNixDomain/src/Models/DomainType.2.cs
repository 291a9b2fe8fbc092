namespace CalleNix.Domain.Models;

/// <summary>
/// Distinguishes user's account origin to improve account resolving.
/// </summary>
public enum DomainType
{
    /// <summary>
    /// Local machine user account
    /// </summary>
    Local=1,
    /// <summary>
    /// User belongs to a AD domain
    /// </summary>
    Network=2,
    /// <summary>
    /// Like System, LocalService will be mapped to an external account, found in DB.
    /// </summary>
    Internal=3
}
