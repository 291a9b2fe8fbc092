namespace CalleNix.Domain.Models;

// unify UserActResult (in TORRELIO Web query packs as 7 3 and 7 4) with what comes in user response
public enum UserAction
{
    /// <summary>
    /// Result of a user's answer to a pop-up.
    /// </summary>
    Ok,
    Cancel,
    TimeOut,
    Retain
}
