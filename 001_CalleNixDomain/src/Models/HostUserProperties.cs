namespace CalleNix.Domain.Models;

#nullable disable

/// <summary>
/// User properties returned by the host with an authentication result.
/// </summary>
public class HostUserProperties
{
}
