/*
 * Contract for reading network addresses, the user name and the domain name.
 */
namespace CalleNix.Infra.Commons;

public interface ISystemUtils
{
    List<string> GetAllNetworkAddr();
    string? GetUsername();
    string? GetDomainName();
}
