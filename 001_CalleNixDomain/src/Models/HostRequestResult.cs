namespace CalleNix.Domain.Models;

/// <summary>
/// Results of a host request.
/// </summary>
public enum HostRequestResult
{
    Error = 0,
    Success = 1,
    /// <summary>
    /// Both names equal 1, so ToString on 1 may return either name.
    /// </summary>
    Sucess = 1  // same as Success - typo in client.. keep it for compatibility
}
