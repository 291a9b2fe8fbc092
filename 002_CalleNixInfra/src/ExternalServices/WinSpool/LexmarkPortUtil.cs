/*
 * Resolves the network address behind a local printer port by scanning the IPNET registry key.
 * Each subkey is checked for a PortName value that matches the port, and the name of the matching
 * subkey is passed to the network helper to get an IP. Any failure is logged and gives an empty
 * string.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.ExternalServices.WinRegistry;

#pragma warning disable CA1416 // Validar a compatibilidade da plataforma

namespace CalleNix.Infra.ExternalServices.WinSpool
{
    public class LexmarkPortUtil : ILexmarkPortUtil
    {
        private readonly IRegistryHelper registryHelper;
        private readonly INetworkHelper networkHelper;

        /// <summary>
        /// This path has no hive prefix. It is passed bare to EnumSubKeys, but GetValue gets
        /// HKEY_LOCAL_MACHINE prepended.
        /// </summary>
        private const string lexmarkKey = @"SOFTWARE\lexmark\MarkVision\IPNET";

        public LexmarkPortUtil(IRegistryHelper registryHelper, INetworkHelper networkHelper)
        {
            this.registryHelper = registryHelper;
            this.networkHelper = networkHelper;
        }

        public string GetLexmarkTcpAddress(Vanara.PInvoke.WinSpool.PORT_INFO_2 localPort)
        {
            try
            {
                foreach (string subKey in registryHelper.EnumSubKeys(lexmarkKey))
                {
                    string strongName = (string)registryHelper.GetValue($"HKEY_LOCAL_MACHINE\\{lexmarkKey}\\{subKey}", "PortName", string.Empty);
                    // The match ignores case and the first matching subkey wins. What gets
                    // resolved is the subkey's own name, not a value stored inside it.
                    if (!string.IsNullOrWhiteSpace(strongName) && strongName.Equals(localPort.pPortName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        string ip = networkHelper.GetIPAddress(subKey);
                        return ip; // no need to continue, we just found what we need.
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error("Error getting Lexmark IP address of port {0}: {1}", localPort.pPortName, ex.Message);
            }
            return string.Empty;
        }
    }
}
