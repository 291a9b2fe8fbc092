/*
 * Reads local network state through NetworkInterface and resolves host names through Dns. The
 * address and MAC lookups pick a "primary" interface: the first one that is up and not loopback,
 * falling back to the first interface of any kind. Address selection likewise prefers the
 * requested family but falls back to the interface's first address. The interface lookups log and
 * rethrow failures, while the DNS methods log at debug level and return the input or an empty
 * string.
 */
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Models;
using Serilog;

namespace CalleNix.Infra.Commons.Helpers;

public class NetworkHelper : INetworkHelper
{
    public string GetPrimaryUnicastAddr()
    {
       return GetPrimaryUnicastAddr(AddressFamily.InterNetwork);
    }

    public string GetPrimaryUnicastAddrV6()
    {
       return GetPrimaryUnicastAddr(AddressFamily.InterNetworkV6);
    }

    private static string GetPrimaryUnicastAddr(AddressFamily addressFamily)
    {
        try
        {
            var nics = NetworkInterface.GetAllNetworkInterfaces();

            // Appending the full list means First() still finds an interface when none is up and
            // non-loopback; it throws only when the machine reports no interfaces at all, and that
            // error is logged and rethrown.
            var nicDefaultGw = nics
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                .Where(net => net.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Concat(nics)
                .First();

            var unicastAddresses = nicDefaultGw.GetIPProperties().UnicastAddresses;

            // Because of the Concat fallback, asking for InterNetwork on an interface with only
            // fe80::1 returns "fe80::1", so callers can get the other address family.
            var unicastIPAddressInformation = unicastAddresses
                        .Where(add => add.Address.AddressFamily == addressFamily)
                        .Concat(unicastAddresses)
                        .First();

            return unicastIPAddressInformation.Address.ToString();
        }
        catch (Exception)
        {
            Log.Error("Failed to get primary IP address");
            throw;
        }
    }

    public string GetPrimaryMacAddress()
    {
        try
        {
            var nics = NetworkInterface.GetAllNetworkInterfaces();

            var nicDefaultGw = nics
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                .Where(net => net.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Concat(nics)
                .First();

            // Uses the same interface choice as GetPrimaryUnicastAddr, written out separately, so
            // changing one rule does not change the other.
            return MacToFriendlyName(nicDefaultGw.GetPhysicalAddress());
        }
        catch (Exception)
        {
            Log.Error("Failed to get primary MAC Address");
            throw;
        }
    }

    /// <summary>
    /// Formats each byte as two uppercase hex digits joined by hyphens, e.g. bytes 00 1A 2B become
    /// "00-1A-2B"; an empty address gives "".
    /// </summary>
    public static string MacToFriendlyName(PhysicalAddress physicalAddress)
    {
        return string.Join('-', physicalAddress
                .GetAddressBytes()
                .Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
    }

    public string GetIPAddress(string host)
    {
        // Literal IP strings, v4 or v6, are returned unchanged without a DNS query.
        if (IPAddress.TryParse(host, out var _)) return host;

        try
        {
            var hostEntry = Dns.GetHostEntry(host);
            // The first resolved entry can be IPv4 or IPv6, in whatever order the resolver returns
            // them.
            if (hostEntry.AddressList.Length > 0)
                return hostEntry.AddressList[0].ToString();
        }
        catch (Exception ex)
        {
            Log.Debug("Failure resolving hostname {0}: {1}", host, ex.Message);
        }
        return string.Empty;
    }

    public List<NetworkAddress> GetAllNetworkAddr()
    {
        try
        {
            // The filters run lazily, during the foreach, so their exceptions are still caught
            // below.
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(net => net.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Where(net => net.OperationalStatus == OperationalStatus.Up)
                    .Where(net => net.Supports(NetworkInterfaceComponent.IPv4));

            List<NetworkAddress> networkAddresses = [];

            foreach (var networkInterface in networkInterfaces)
            {
                var mac = MacToFriendlyName(networkInterface.GetPhysicalAddress());
                var unicastAddresses = networkInterface.GetIPProperties().UnicastAddresses
                        .Where(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork);

                foreach (var address in unicastAddresses)
                {
                    var entry = new NetworkAddress
                    {
                        IP = address.Address.ToString(),
                        Mask = address.IPv4Mask.ToString(),
                        MacAddress = mac
                    };
                    networkAddresses.Add(entry);
                }
            }

            return networkAddresses;
        }
        catch (Exception)
        {
            Log.Error("Failed to get local network interfaces");
            throw;
        }
    }

    public string GetIpv4ByIpv6(string ipv6)
    {
        // Text after % (the zone part) is dropped, e.g. "fe80::1%eth0" becomes "fe80::1", and the
        // brackets of "[fe80::1]" are removed next.
        var addresses = ipv6.Split("%");
        if (addresses.Length > 0) ipv6 = addresses[0];
        ipv6 = ipv6.Replace("[", "").Replace("]", "");
        try
        {
            var addressList = Dns.GetHostEntry(ipv6).AddressList.Where(a => a?.AddressFamily == AddressFamily.InterNetwork);
            // If we found addresses we are only interested in IPv4 addresses, take first one which should be an IPv4
            if (addressList.Any())
            {
                Log.Debug("Ipv6 {0} has been resolved to {1}", ipv6, addressList.First());
                return addressList.First().ToString();
            }
        }
        catch (Exception)
        {
            Log.Debug("Unable to resolve {0} to a ipv4 address", ipv6);
        }
        // With no IPv4 result or a failed lookup, the cleaned IPv6 text is returned instead.
        return ipv6;
    }
}
