namespace CalleNix.Domain.Models;

public enum HostRequestResult
{
    Error,
    Success,
    /// <summary>
    /// Sucess has the same value as Success, so either name compares equal.
    /// </summary>
    Sucess = Success// old typo, it'll save some refactoring debt.
}
