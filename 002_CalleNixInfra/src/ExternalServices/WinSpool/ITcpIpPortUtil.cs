/*
 * Declares getting an IP address for a port, given the port monitor list.
 */
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool;
public interface ITcpIpPortUtil
{
    string GetIpAddress(PORT_INFO_2 localPort, List<MONITOR_INFO_2> monitors);
}
