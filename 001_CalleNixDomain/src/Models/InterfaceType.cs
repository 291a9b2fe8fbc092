namespace CalleNix.Domain.Models;

/// <summary>
/// Pop up type to open - defines if will be an authentication of alert popup.
/// </summary>
public enum InterfaceType
{
    PIN = 0,
    Auth = 1,
    Alert = 2,
    Error = 3,
    ChargeBack = 4,
    Contingency = 5,
    ConnectionTest = 6,
    /// <summary>
    /// None has no explicit value, so it takes 7, one after ConnectionTest.
    /// </summary>
    None
}
