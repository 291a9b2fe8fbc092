/*
 * Reports the primary unicast address (with a V6 variant), the primary MAC address and all
 * addresses. It also resolves a host to an IP and an IPv6 address to IPv4.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons
{
    public interface INetworkHelper
    {
        string GetPrimaryUnicastAddr();
        string GetPrimaryUnicastAddrV6();
        string GetPrimaryMacAddress();
        List<NetworkAddress> GetAllNetworkAddr();
        string GetIPAddress(string host);
        string GetIpv4ByIpv6(string ipv6);
    }
}
