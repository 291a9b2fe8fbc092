/*
 * Authenticates for a print job and returns a host session result asynchronously.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Authentication
{
    public interface IInteractiveAuthentication
    {
        Task<HostAccessAuthenticateResultToSession> Authenticate(PrintJob job, CancellationToken cToken);
    }
}
