/*
 * Queries the host's primary addresses, MAC address and all network addresses, and resolves host
 * names; the IPv6-to-IPv4 lookup may return null.
 */
namespace CalleNix.Domain.Commons;

using CalleNix.Domain.Models;

public interface INetworkHelper
{
    string GetPrimaryUnicastAddr();
    string GetPrimaryUnicastAddrV6();
    string GetPrimaryMacAddress();
    List<NetworkAddress> GetAllNetworkAddr();
    string GetIPAddress(string host);
    string? GetIpv4ByIpv6(string ipv6);

}
