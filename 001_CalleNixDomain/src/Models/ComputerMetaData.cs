/*
 * Describes the host machine: name and OS come from Environment, while the address fields start
 * empty for callers to fill.
 */
using System;
using System.Net.Sockets;

namespace CalleNix.Domain.Models;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;

[ExcludeFromCodeCoverage]
public class ComputerMetaData
{
    public string MachineName => Environment.MachineName;

    public string MacAddress { get; set; } = string.Empty;

    public string PrimaryUnicastAddress { get; set; } = string.Empty;

    public List<NetworkAddress> NetworkAddresses { get; set; } = new();

    public OperatingSystem Os => Environment.OSVersion;

    /// <summary>
    /// Set from Environment once at construction, unlike Os, which is re-read on every access.
    /// </summary>
    public string OSVersionName { get; set; } = Environment.OSVersion.VersionString;
}
