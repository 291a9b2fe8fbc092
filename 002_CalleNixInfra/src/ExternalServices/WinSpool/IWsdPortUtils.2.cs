/*
 * Gets the address behind a WSD printer port from its PORT_INFO_2.
 */
namespace CalleNix.Infra.ExternalServices.WinSpool;

public interface IWsdPortUtils
{
    string GetWsdPortAddress(Vanara.PInvoke.WinSpool.PORT_INFO_2 localPort);
}
