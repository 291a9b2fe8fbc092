/*
 * Reports the local machine's identity for the rest of the agent: its host name and active IP
 * addresses, plus the current user name and domain. On Windows the user name and domain come from
 * the Windows identity, and elsewhere from the environment. The three methods are independent and
 * keep no state, so they can be called in any order.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;
using CalleNix.Domain.Models.Settings;
using Serilog;

namespace CalleNix.Infra.Commons
{
    public class SystemUtils : ISystemUtils
    {

        /// <summary>
        /// The machine name always comes first. It is followed by every unicast address of each
        /// non-loopback interface that is up, in enumeration order. An enumeration failure is
        /// logged and rethrown, so a partial list is never returned.
        /// </summary>
        public List<string> GetAllNetworkAddr()
        {
            try
            {
                List<string> listaNetworkAddrs =
                [
                    Environment.MachineName
                ];
                foreach (
                    NetworkInterface netInterface in NetworkInterface
                        .GetAllNetworkInterfaces()
                        .Where(net => net.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        .Where(net => net.OperationalStatus == OperationalStatus.Up)
                        .Where(net =>
                            net.Supports(NetworkInterfaceComponent.IPv4)
                            || net.Supports(NetworkInterfaceComponent.IPv6)
                        ) // Filtra interfaces com IPv4 ou IPv6
                )
                {
                    IEnumerable<IPAddress> addrs = netInterface
                        .GetIPProperties()
                        .UnicastAddresses.Select(u => u.Address);
                    foreach (IPAddress addr in addrs)
                    {
                        if (addr.AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            // IPv6 link-local addresses carry a zone suffix, so "fe80::1%3" is
                            // stored as "fe80::1".
                            string[] split = addr.ToString().Split("%");
                            listaNetworkAddrs.Add(split[0]);
                        }
                        else if (addr.AddressFamily == AddressFamily.InterNetwork)
                        {
                            listaNetworkAddrs.Add(addr.ToString());
                        }
                    }
                }
                return listaNetworkAddrs;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to get local network interfaces: {0}", ex);
                throw;
            }
        }

        public string GetUsername()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string username = Environment.UserName;
                // Outside Windows the environment name with no backslash is returned as is; only a
                // qualified form keeps its second segment.
                string[] split = username.Split('\\');
                if (split.Length >= 2)
                {
                    username = split[1];
                }
                return username;
            }

            // Obtém o WindowsIdentity atual
            string? windowsIdentity = WindowsIdentity.GetCurrent().Name;

            // Verifica se o WindowsIdentity está disponível e válido
            if (!string.IsNullOrWhiteSpace(windowsIdentity))
            {
                Log.Debug("WindowsIdentity.GetCurrent(): {0}", windowsIdentity);
                string[] split = windowsIdentity.Split('\\');
                if (split.Length == 2 && !string.IsNullOrWhiteSpace(split[1]))
                {
                    return split[1];
                }
            }

            // Retorna o nome do usuário do ambiente se não for possível obter o nome do usuário do WindowsIdentity
            return Environment.UserName;
        }

        public string GetDomainName()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string[] split = Environment.UserName.Split('\\');
                if (split.Length >= 2)
                {
                    return split[0];
                }
                return Environment.MachineName;
            }

            // Obtém o WindowsIdentity atual
            string? windowsIdentity = WindowsIdentity.GetCurrent().Name;

            // Verifica se o WindowsIdentity está disponível e válido
            if (!string.IsNullOrWhiteSpace(windowsIdentity))
            {
                Log.Debug("WindowsIdentity.GetCurrent(): {0}", windowsIdentity);
                string[] split = windowsIdentity.Split('\\');
                if (split.Length == 2 && !string.IsNullOrWhiteSpace(split[0]))
                {
                    return split[0];
                }
            }

            // Retorna o nome da máquina se não for possível obter o domínio do WindowsIdentity
            return Environment.MachineName;
        }
    }
}
