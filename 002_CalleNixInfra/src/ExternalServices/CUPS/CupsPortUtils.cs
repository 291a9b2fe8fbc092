/*
 * Derives network details from a CUPS printer URI. GetTcpIpPrinterPort resolves the URI's host to
 * an IP address paired with the fixed port 9100, and GetNewCupsUri rebuilds a printer's first port
 * URI around a new host address. Both treat the 'torrelio' scheme specially.
 */
using CalleNix.Domain.ExternalServices.WinSpool;
using CalleNix.Domain.Models;
using System.Text.RegularExpressions;
using CalleNix.Domain.Commons.Exceptions;
using Serilog;
using CalleNix.Domain.Commons;

namespace CalleNix.Infra.ExternalServices.CUPS;

public class CupsPortUtils : IPortUtils
{
    private readonly INetworkHelper networkHelper;

    public CupsPortUtils(INetworkHelper networkHelper)
    {
        this.networkHelper = networkHelper;
    }

    public TcpIpPrinterPort GetTcpIpPrinterPort(Uri uri)
    {
        try
        {
            if (uri == null)
            {
                return null;
            }
            var tcpPort = new TcpIpPrinterPort
            {
                Ip = networkHelper.GetIPAddress(GetHost(uri)),
                Port = 9100
            };

            // Anything after '%' is dropped, so an address like 'fe80::1%eth0' keeps only
            // 'fe80::1'; a blank result or any exception gives null.
            var ip = tcpPort.Ip.Split("%");
            if (ip.Length > 0)
            {
                tcpPort.Ip = ip[0];
            }

            if (!string.IsNullOrWhiteSpace(tcpPort.Ip))
            {
                return tcpPort;
            }
        }
        catch (Exception ex)
        {
            Log.Error("Error getting TCP IP port for: {0}", ex);
        }
        return null;
    }

    private string GetHost(Uri uri)
    {
        if (uri.Scheme != "torrelio")
        {
            return uri.DnsSafeHost;
        }
        return uri.Segments[1].Replace("/", "").Split(":")[0];
    }


    public string GetNewCupsUri(PrinterInfo printer, string newAddress)
    {
        if (!printer.Ports[0].StartsWith("torrelio://"))
            throw new JobProcessException("Port " + printer.Ports[0] + " is not supported");

        var splitUri = Regex.Replace(printer.Ports.First(), "[^:]+://", "").Split('/');
        var uri = new System.Text.StringBuilder();

        uri.Append(splitUri[0]);
        uri.Append("://");
        var hostAndOptionalPort = splitUri[1].Split(':');

        if (hostAndOptionalPort.Length > 1)
        {
            uri.Append(newAddress);
            uri.Append(':');
            uri.Append(hostAndOptionalPort[1]);
        }
        else
        {
            uri.Append(newAddress);
        }

        for (var i = 2; i < splitUri.Length; i++)
        {
            uri.Append('/');
            uri.Append(splitUri[i]);
        }

        return uri.ToString();
    }
}
