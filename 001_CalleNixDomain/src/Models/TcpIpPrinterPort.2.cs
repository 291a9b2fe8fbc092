/*
 * Holds a printer's IP address and TCP port; the port defaults to
 * ServiceDefaults.PrintersDefaultTcpIpPort.
 */
using System.Diagnostics.CodeAnalysis;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models.HostModels;
using CalleNix.Domain.Models.ParserModels;

namespace CalleNix.Domain.Models;

[ExcludeFromCodeCoverage]
public class TcpIpPrinterPort
{
    public string Ip { get; set; } = string.Empty;
    public int Port { get; set; } = ServiceDefaults.PrintersDefaultTcpIpPort;
}
