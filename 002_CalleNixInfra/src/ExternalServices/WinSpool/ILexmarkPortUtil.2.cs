/*
 * Resolves a Lexmark port's TCP address from a Vanara spooler PORT_INFO_2 structure.
 */
namespace CalleNix.Infra.ExternalServices.WinSpool;

public interface ILexmarkPortUtil
{
    string GetLexmarkTcpAddress(Vanara.PInvoke.WinSpool.PORT_INFO_2 localPort);
}
