/*
 * Holds one network address as strings: IP, subnet mask and MAC address, each empty by default.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Models;

#nullable disable

[ExcludeFromCodeCoverage]
public class NetworkAddress
{
    public string           Mask {get;set;} = string.Empty;
    public string           IP {get;set;} = string.Empty;
    public string           MacAddress {get;set;} = string.Empty;
}
