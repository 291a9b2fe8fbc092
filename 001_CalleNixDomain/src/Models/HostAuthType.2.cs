namespace CalleNix.Domain.Models;

public enum HostAuthType
{
    /// <summary>
    /// None means no authentication.
    /// </summary>
    PIN,
    UserPassword,
    /// <summary>
    /// old name: AUTHNULL
    /// </summary>
    None,
}
