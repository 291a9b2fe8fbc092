/*
 * Finds a network address for a printer by walking its port names in order and returning the first
 * one that resolves. Standard TCP/IP monitor ports are resolved through tcpIpPortUtil, ports named
 * with a WSD prefix through wsdPortUtils, and any other port through a Lexmark lookup. Each result
 * is paired with the default printer TCP port. Null is returned when no port resolves or when an
 * exception stops the scan. The CUPS-related members throw PlatformNotSupportedException.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Models;
using Serilog;
using Vanara.InteropServices;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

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
        throw new PlatformNotSupportedException();
    }

    public TcpIpPrinterPort GetTcpIpPrinterPort(List<string> printerPorts, List<PORT_INFO_2> localPorts, List<MONITOR_INFO_2> monitors)
    {
        try
        {
            foreach (var port in printerPorts)
            {
                // When no local port matches, Find returns a default entry with null names, and
                // the check below skips it.
                var localPort = localPorts.Find(p => p.pPortName == port);
                if (string.IsNullOrWhiteSpace(localPort.pPortName) || string.IsNullOrWhiteSpace(localPort.pMonitorName))
                {
                    continue;
                }

                // TCP/IP Port Standard Port
                if (localPort.pMonitorName.Equals("TCPMON.DLL", StringComparison.InvariantCultureIgnoreCase))
                {
                    // A TCPMON port without an address moves on to the next port; the WSD and
                    // Lexmark checks are not tried for it.
                    var tcpIpAddress = tcpIpPortUtil.GetIpAddress(localPort, monitors);
                    if (string.IsNullOrEmpty(tcpIpAddress))
                    {
                        continue;
                    }

                    return new TcpIpPrinterPort
                    {
                        Ip = tcpIpAddress,
                        Port = Domain.Defaults.ServiceDefaults.PrintersDefaultTcpIpPort
                    };
                }

                // Web Service Discovery (WSD) Port 
                if (localPort.pPortName.StartsWith("WSD-", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The prefix test ignores case, so a port named "wsd-1234" also matches.
                    Log.Verbose("WSD - Port identified: {0}", localPort.pPortName);

                    string? wsdNetworkAddress = wsdPortUtils.GetWsdPortAddress(localPort);

                    if (string.IsNullOrEmpty(wsdNetworkAddress))
                    {
                        Log.Error("WSD - Error finding the address of WSD port {0}", localPort.pPortName);
                        continue;
                    }

                    return new TcpIpPrinterPort
                    {
                        Ip = wsdNetworkAddress,
                        Port = Domain.Defaults.ServiceDefaults.PrintersDefaultTcpIpPort
                    };
                }

                // No ethernet
                // Lexmark V4 Monitor
                var lexmarkAddress = lexmarkPortUtil.GetLexmarkTcpAddress(localPort);
                // Every port that is neither TCPMON nor WSD reaches this Lexmark lookup, and a
                // blank result moves on to the next port.
                if (!string.IsNullOrWhiteSpace(lexmarkAddress))
                {
                    return new TcpIpPrinterPort
                    {
                        Ip = lexmarkAddress,
                        Port = Domain.Defaults.ServiceDefaults.PrintersDefaultTcpIpPort
                    };
                }
            }
        }
        catch (Exception ex)
        {
            // An exception on one port ends the whole scan, so the method returns null even if
            // later ports could have resolved.
            Log.Error("Error collecting TCP/IP port info: {0}", ex.Message);
        }

        return null;
    }

    public TcpIpPrinterPort GetTcpIpPrinterPort(Uri uri)
    {
        throw new PlatformNotSupportedException();
    }
}
