/*
 * Resolves a TCP/IP printer port either from a printer's port names plus the local port and
 * monitor lists, or from a URI. It also builds a new CUPS URI for a printer at another address.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.ExternalServices.WinSpool
{
    public interface IPortUtils
    {
        TcpIpPrinterPort GetTcpIpPrinterPort(List<string> printerPorts, List<Vanara.PInvoke.WinSpool.PORT_INFO_2> localPorts, List<Vanara.PInvoke.WinSpool.MONITOR_INFO_2> monitors);
        TcpIpPrinterPort GetTcpIpPrinterPort(Uri uri);
        string GetNewCupsUri(PrinterInfo printer, string newAddress);
    }
}
