/*
 * Returns domain names; passing forceSync as true requests a fresh sync.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Authentication
{
    public interface IAuthenticationDomains
    {
        List<string> GetDomains(CancellationToken cToken, bool forceSync = false);
    }
}
