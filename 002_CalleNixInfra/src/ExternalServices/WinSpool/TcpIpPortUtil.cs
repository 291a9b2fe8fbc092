/*
 * Finds the IP address of a printer port from the settings its port monitor keeps in the registry.
 * GetIpAddress picks the monitor that matches the port, builds that port's key under the monitor,
 * then tries a fixed list of value names in order. GetIpFromRegistry reads one value and resolves
 * it through the network helper. The first non-blank result wins, and errors are logged and give
 * an empty string.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.ExternalServices.WinRegistry;

#pragma warning disable CA1416 // Validar a compatibilidade da plataforma

namespace CalleNix.Infra.ExternalServices.WinSpool
{
    public class TcpIpPortUtil : ITcpIpPortUtil
    {
        private readonly IRegistryHelper registryHelper;
        private readonly INetworkHelper networkHelper;

        private const string tcpIPPortsKey = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Print\\Monitors";
        /// <summary>
        /// Order sets precedence: a port that has both HostName and IP Number resolves from
        /// HostName.
        /// </summary>
        private readonly string[] tcpAddrKeys = new string[] { "HostName", "HWAddress", "NetworkAddress", "HPNetworkPrinterID", "IP Number" };

        public TcpIpPortUtil(IRegistryHelper registryHelper, INetworkHelper networkHelper)
        {
            this.registryHelper = registryHelper;
            this.networkHelper = networkHelper;
        }

        public string GetIpAddress(Vanara.PInvoke.WinSpool.PORT_INFO_2 localPort, List<Vanara.PInvoke.WinSpool.MONITOR_INFO_2> monitors)
        {
            try
            {
                // A monitor matches if its DLL name equals the port's monitor name, or if its own
                // name equals the port name, ignoring case both times.
                var sameMon = monitors.Where(m => m.pDLLName.Equals(localPort.pMonitorName, StringComparison.InvariantCultureIgnoreCase) || m.pName.Equals(localPort.pPortName, StringComparison.InvariantCultureIgnoreCase));
                if (sameMon.Count() == 0)
                {
                    return string.Empty;
                }

                // Only the first matching monitor is used, giving a key of the form
                // Monitors\<monitor name>\Ports\<port name>.
                string portKey = $"{tcpIPPortsKey}\\{sameMon.First().pName}\\Ports\\{localPort.pPortName}";

                foreach (string key in tcpAddrKeys)
                {
                    string result = GetIpFromRegistry(localPort, portKey, key);
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error("Error getting ip address of port {0}: {1}", localPort.pPortName, ex.Message);
            }

            return string.Empty;
        }

        private string GetIpFromRegistry(Vanara.PInvoke.WinSpool.PORT_INFO_2 localPort, string portKey, string key)
        {
            try
            {
                string keyresult = (string)registryHelper.GetValue(portKey, key, string.Empty);

                if (string.IsNullOrWhiteSpace(keyresult))
                {
                    return string.Empty;
                }

                string ip = networkHelper.GetIPAddress(keyresult);
                // A null from the helper becomes empty, so the caller's blank check moves on to
                // the next value name.
                return string.IsNullOrEmpty(ip) ? string.Empty : ip;
            }
            catch (Exception ex)
            {
                // Errors for one value name are logged here and give an empty result, so the
                // caller's loop still tries the remaining names.
                Serilog.Log.Error("Error getting ip address of port {0}: {1}", localPort.pPortName, ex.Message);
            }

            return string.Empty;
        }
    }
}
