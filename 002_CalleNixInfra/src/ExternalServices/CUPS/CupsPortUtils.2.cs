/*
 * Derives a CUPS printer's IP from its device URI and rewrites backend URIs to point at a new
 * address. GetTcpIpPrinterPort resolves dnssd URIs through the mDNS finder and other URIs through
 * the network helper after extracting the host, and it always sets the default printer TCP port.
 * GetNewCupsUri unwraps a backend URI into the inner device URI with the host replaced. The
 * overload taking spooler port lists is not supported here.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using Serilog;
using Vanara.PInvoke;

namespace CalleNix.Infra.ExternalServices.CUPS;

public class CupsPortUtils : IPortUtils
{
    private readonly INetworkHelper networkHelper;
    private readonly ICupsPrinterDnssdFinder cupsPrinterDnssdFinder;

    public CupsPortUtils(INetworkHelper networkHelper, ICupsPrinterDnssdFinder cupsPrinterDnssdFinder)
    {
        this.networkHelper = networkHelper;
        this.cupsPrinterDnssdFinder = cupsPrinterDnssdFinder;
    }

    public TcpIpPrinterPort? GetTcpIpPrinterPort(List<string> printerPorts, List<Vanara.PInvoke.WinSpool.PORT_INFO_2> localPorts, List<Vanara.PInvoke.WinSpool.MONITOR_INFO_2> monitors)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Returns null for a null URI, an unresolved dnssd lookup, an empty IP or any exception, which
    /// is logged. The dnssd lookup is waited on synchronously, blocking the calling thread.
    /// </summary>
    public TcpIpPrinterPort? GetTcpIpPrinterPort(Uri? uri)
    {
        try
        {
            if (uri is null)
            {
                return null;
            }
            var result = new TcpIpPrinterPort() { Port = ServiceDefaults.PrintersDefaultTcpIpPort };
            if (uri.AbsoluteUri.Contains("dnssd", StringComparison.InvariantCultureIgnoreCase))
            {
                //Resolve printer address by using the mDNS
                var printerAddress = this.cupsPrinterDnssdFinder.GetDevicesFromDnssd(uri.ToString()).GetAwaiter().GetResult();
                if (printerAddress is null || !printerAddress.HasValue || printerAddress.Value.Item2 is null)
                {
                    Log.Error("Failed to resolve dnssd URI: {Uri}", uri);
                    return null;
                }

                result.Ip = printerAddress.Value.Item2.Host;
            }
            else
            {
                result.Ip = networkHelper.GetIPAddress(this.GetHost(uri));
            }

            if (!string.IsNullOrWhiteSpace(result.Ip))
            {
                // Drops an IPv6 zone suffix, so fe80::1%eth0 becomes fe80::1.
                var split = result.Ip.Split("%");
                if (split.Length > 0)
                {
                    result.Ip = split[0];
                }

                return result;
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Error getting TCP IP port");
        }

        return null;
    }

    private string? GetHost(Uri uri)
    {
        if (uri.Scheme == ServiceDefaults.TorrelioBackendScheme)
        {
            return uri.Segments[1].Replace("/", "").Split(":")[0];
        }
        else
        {
            return uri.DnsSafeHost;
        }
    }

    public string GetNewCupsUri(PrinterInfo printer, string newAddress)
    {
        if (!printer.Ports[0].StartsWith(ServiceDefaults.TorrelioBackendScheme + "://"))
        {
            throw new JobProcessException($"Port {printer.Ports[0]} is not supported");
        }

        var fullUri = System.Text.RegularExpressions.Regex.Replace(printer.Ports[0], "[^:]+://", "");
        var split = fullUri.Split('/');

        var strBuilder = new System.Text.StringBuilder();
        strBuilder.Append(split[0]);
        strBuilder.Append("://");

        var split1 = split[1].Split(":");
        if (split1.Length > 1)
        {
            strBuilder.Append(newAddress);
            strBuilder.Append(":");
            strBuilder.Append(split1[1]);
        }
        else
        {
            strBuilder.Append(newAddress);
        }

        for (int i = 2; i < split.Length; i++)
        {
            strBuilder.Append('/');
            strBuilder.Append(split[i]);
        }

        return strBuilder.ToString();
    }
}
