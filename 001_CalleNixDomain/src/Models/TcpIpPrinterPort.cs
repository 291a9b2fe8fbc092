/*
 * Holds a printer's IP address and TCP port, with the port defaulting to 9100.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Models;

[ExcludeFromCodeCoverage]
public class TcpIpPrinterPort
{
    public string Ip { get; set; } = string.Empty;

    public int Port { get; set; } = 9100;
}
