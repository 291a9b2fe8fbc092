/*
 * Reads local network interfaces and DNS to report this machine's addresses and MAC, and to turn
 * host names or IPv6 addresses into IP strings. The primary interface is the first one that is up
 * and not loopback, falling back to the first interface of any kind. The interface-reading methods
 * log and rethrow on failure, while the DNS methods log at debug level and return a fallback
 * string.
 */
using System.Linq;
using System.Net;
using CalleNix.Domain.Commons;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Infra.Commons.Helpers;

public class NetworkHelper : INetworkHelper
{
    public string GetPrimaryUnicastAddr() => GetPrimaryUnicastAddr(AddressFamily.InterNetwork);

    public string GetPrimaryUnicastAddrV6() => GetPrimaryUnicastAddr(AddressFamily.InterNetworkV6);

    public string GetPrimaryMacAddress()
    {
        try
        {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            // Concatenating the full list lets First fall back to any interface when none is up
            // and non-loopback; it throws only when the machine reports no interfaces at all.
            return MacToFriendlyName(networkInterfaces
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                .Where(net => net.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Concat(networkInterfaces)
                .First()
                .GetPhysicalAddress());
        }
        catch (Exception e)
        {
            Log.Error("Failed to get primary MAC Address");
            throw;
        }
    }

    public List<NetworkAddress> GetAllNetworkAddr()
    {
        try
        {
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(net => net.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Where(net => net.OperationalStatus == OperationalStatus.Up)
                .Where(net => net.Supports(NetworkInterfaceComponent.IPv4));

            List<NetworkAddress> addresses = new List<NetworkAddress>();
            foreach (var networkInterface in networkInterfaces)
            {
                string mac = MacToFriendlyName(networkInterface.GetPhysicalAddress());
                // Each IPv4 address of an interface gives its own entry, so an interface with two
                // addresses yields two entries that share one MAC.
                var networkInterfaceUnicastAddresses = networkInterface.GetIPProperties().UnicastAddresses
                    .Where(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork);
                foreach (var address in networkInterfaceUnicastAddresses)
                {
                    var netAddress = new NetworkAddress
                    {
                        IP = address.Address.ToString(),
                        Mask = address.IPv4Mask.ToString(),
                        MacAddress = mac
                    };
                    addresses.Add(netAddress);
                }
            }

            return addresses;
        }
        catch (Exception e)
        {
            Log.Error("Failed to get local network interfaces");
            throw;
        }
    }

    private static string GetPrimaryUnicastAddr(AddressFamily addressFamily)
    {
        try
        {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            var unicastIpAddressInformation = networkInterfaces
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                .Where(net => net.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Concat(networkInterfaces)
                .First() // Primary network card
                .GetIPProperties()
                .UnicastAddresses;

            // Prefers an address of the requested family, otherwise the interface's first unicast
            // address of any family; an interface with no unicast addresses makes First throw.
            return unicastIpAddressInformation.Where(add => add.Address.AddressFamily == addressFamily)
                .Concat(unicastIpAddressInformation)
                .First().Address.ToString();
        }
        catch (Exception e)
        {
            Log.Error("Failed to get primary IP address");
            throw;
        }
    }

    public static string MacToFriendlyName(PhysicalAddress physicalAddress)
    {
        // Each byte becomes two uppercase hex digits joined by dashes, e.g. bytes 0x00, 0x1A and
        // 0x2B give "00-1A-2B"; an empty address gives an empty string.
        return string.Join('-', physicalAddress.GetAddressBytes().Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
    }

    public string GetIPAddress(string host)
    {
        // A literal IPv4 or IPv6 address is returned unchanged, with no DNS query.
        if (IPAddress.TryParse(host, out _))
            return host;
        
        try
        {
            var ipHostEntry = Dns.GetHostEntry(host);
            // Returns the first resolved address, which may be IPv6; a resolution failure or an
            // empty address list gives an empty string.
            if (ipHostEntry.AddressList.Length > 0)
                return ipHostEntry.AddressList[0].ToString();
        }
        catch (Exception ex)
        {
            Log.Debug("Failure resolving hostname {0}: {1}", host, ex.Message);
        }

        return string.Empty;
    }
    
    public string GetIpv4ByIpv6(string ipv6)
    {
        var parts = ipv6.Split("%");
        if (parts.Length > 0)
        {
            ipv6 = parts[0];
        }
        
        // Drops any zone suffix and brackets, e.g. "[fe80::1%eth0]" splits to "[fe80::1" and then
        // becomes "fe80::1".
        ipv6 = ipv6.Replace("[", "").Replace("]", "");
        try
        {
            var entry = Dns.GetHostEntry(ipv6);
            
            var ipV4 = entry.AddressList.Where(a => a is { AddressFamily: AddressFamily.InterNetwork });
            if (ipV4.Any())
            {
                Log.Debug("Ipv6 {0} has been resolved to {1}", ipv6, ipV4.First());
                return ipV4.First().ToString();
            }
        }
        catch (Exception e)
        {
            Log.Debug("Unable to resolve {0} to a ipv4 address", ipv6);
        }

        // When no IPv4 address is found or the lookup fails, the cleaned IPv6 text is returned.
        return ipv6;
    }
}
