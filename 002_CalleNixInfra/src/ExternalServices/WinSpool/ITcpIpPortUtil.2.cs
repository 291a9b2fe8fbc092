/*
 * Gets an IP address for a spooler port, given the list of installed port monitors.
 */
namespace CalleNix.Infra.ExternalServices.WinSpool;

public interface ITcpIpPortUtil
{
    string GetIpAddress(Vanara.PInvoke.WinSpool.PORT_INFO_2 localPort, List<Vanara.PInvoke.WinSpool.MONITOR_INFO_2> monitors);
}
