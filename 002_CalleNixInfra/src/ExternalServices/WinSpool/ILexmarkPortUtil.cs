/*
 * Declares reading a TCP address string from a WinSpool PORT_INFO_2 port.
 */
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool;

public interface ILexmarkPortUtil
{
    string GetLexmarkTcpAddress(PORT_INFO_2 localPort);
}
