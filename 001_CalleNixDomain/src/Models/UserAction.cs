namespace CalleNix.Domain.Models;

/// <summary>
/// Pop up messages and user answers.
/// </summary>
public enum UserAction
{
    /// <summary>
    /// Zero is Ok, so an unset answer reads as the user accepting.
    /// </summary>
    Ok = 0,
    Cancel = 1,
    TimeOut = 2,
    Retain = 3
}
