/*
 * Declares a read of a list of domain names; its forceSync flag defaults to false.
 */
namespace CalleNix.Domain.Features.Authentication;

public interface IAuthenticationDomains
{
    List<string> GetDomains(CancellationToken cToken, bool forceSync = false);
}
