/*
 * Finds the network address behind a Windows printer's spooler ports. GetTcpIpPrinterPort walks
 * the printer's port names in order and looks each one up in the enumerated local ports. It
 * chooses a helper by the port's monitor or name: the standard TCP/IP monitor first, then ports
 * prefixed "WSD-", then a fallback helper for all others. The first non-empty address wins and is
 * returned with port 9100. An exception is logged and yields null, the same result as finding no
 * address.
 */
using CalleNix.Domain.ExternalServices.WinSpool;
using CalleNix.Domain.Models;
using static Vanara.PInvoke.WinSpool;
using Serilog;
namespace CalleNix.Infra.ExternalServices.WinSpool;
public class WinPortUtils : IPortUtils
{
    private readonly IWsdPortUtils wsdPortUtils;
    private readonly ILexmarkPortUtil lexmarkPortUtil;
    private readonly ITcpIpPortUtil tcpIpPortUtil;

    public WinPortUtils(IWsdPortUtils wsdPortUtils, ILexmarkPortUtil lexmarkPortUtil, ITcpIpPortUtil tcpIpPortUtil)
    {
        this.wsdPortUtils = wsdPortUtils;
        this.lexmarkPortUtil = lexmarkPortUtil;
        this.tcpIpPortUtil = tcpIpPortUtil;
    }

    public string GetNewCupsUri(PrinterInfo printer, string newAddress)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Obtém o IP da porta do spooler do Windows, caso esta seja baseada em TCP/IP
    /// </summary>
    /// <returns>null se a porta não for TCP/IP</returns>
    public TcpIpPrinterPort? GetTcpIpPrinterPort(List<string> printerPorts, List<PORT_INFO_2> localPorts, List<MONITOR_INFO_2> monitors)
    {
        try
        {
            foreach (string port in printerPorts)
            {
                // Find on a list of structs returns a default PORT_INFO_2 with null strings when
                // no name matches. The whitespace checks below therefore skip unknown port names.
                PORT_INFO_2 localport = localPorts.Find(p => p.pPortName == port);

                if (!string.IsNullOrWhiteSpace(localport.pPortName) && !string.IsNullOrWhiteSpace(localport.pMonitorName))
                {
                    // The monitor name is compared case-insensitively, and this test runs before
                    // the WSD prefix test. A port on this monitor whose name starts with "WSD-" is
                    // handled here.
                    if (localport.pMonitorName.Equals("TCPMON.DLL", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string ipAddress = tcpIpPortUtil.GetIpAddress(localport, monitors);
                        if (string.IsNullOrEmpty(ipAddress))
                            continue;

                        // The port number is always 9100, whatever the spooler port is configured
                        // with.
                        return new TcpIpPrinterPort() { Ip = ipAddress, Port = 9100 };
                    }
                    else if (localport.pPortName.StartsWith("WSD-", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Log.Verbose("WSD - Port identified: {0}", localport.pPortName);
                        string ipAddress = wsdPortUtils.GetWsdPortAddress(localport);
                        if (string.IsNullOrEmpty(ipAddress))
                        {
                            Log.Error("WSD - Error finding the address of WSD port {0}", localport.pPortName);
                            // An unresolved WSD port moves on to the printer's next port instead
                            // of ending the search.
                            continue;
                        }

                        return new TcpIpPrinterPort() { Ip = ipAddress, Port = 9100 };
                    }
                    else
                    {
                        // Every other port reaches this helper. An empty result silently falls
                        // through to the next port, whereas an unresolved WSD port logs an error.
                        string ipAddress = lexmarkPortUtil.GetLexmarkTcpAddress(localport);
                        if (!string.IsNullOrWhiteSpace(ipAddress))
                        {
                            return new TcpIpPrinterPort() { Ip = ipAddress, Port = 9100 };
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The try encloses the whole loop, so an exception on one port also skips the ports
            // after it.
            Serilog.Log.Error("Error collecting TCP/IP port info: {0}", ex.Message);
        }

        return null;
    }

    public TcpIpPrinterPort? GetTcpIpPrinterPort(Uri uri)
    {
        throw new PlatformNotSupportedException();
    }
}
