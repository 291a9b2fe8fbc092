using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Models;

#nullable disable

/// <summary>
/// User properties the host returns with an authentication result; no member is read yet.
/// </summary>
[ExcludeFromCodeCoverage]
public class HostUserProperties
{
}
