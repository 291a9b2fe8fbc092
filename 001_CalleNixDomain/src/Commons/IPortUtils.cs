/*
 * Builds TCP/IP printer port details either from Windows spooler port and monitor lists or from a
 * URI, and produces a replacement CUPS URI that may be null.
 */
namespace CalleNix.Domain.Commons;

using Vanara.PInvoke;
using CalleNix.Domain.Models;

public interface IPortUtils
{
    TcpIpPrinterPort GetTcpIpPrinterPort(List<string> printerPorts,
        List<WinSpool.PORT_INFO_2> localPorts,
        List<WinSpool.MONITOR_INFO_2> monitors);

    TcpIpPrinterPort GetTcpIpPrinterPort(Uri uri);

    string? GetNewCupsUri(PrinterInfo printer, string newAddress);
}
