/*
 * Declares getting an address string for a WinSpool PORT_INFO_2 port.
 */
using static Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool;

public interface IWsdPortUtils
{
    string GetWsdPortAddress(PORT_INFO_2 localPort);
}
