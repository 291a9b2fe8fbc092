/*
 * Authenticates either for a print job or from quota viewer credentials. Both return a host
 * session authentication result asynchronously.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Authentication
{
    public interface IUnathendedAuthentication
    {
        Task<HostAccessAuthenticateResultToSession> Authenticate(PrintJob job, CancellationToken cToken);
        Task<HostAccessAuthenticateResultToSession> AuthenticateQuotaViewer(QuotaViewerCredentials quotaViewerCredentials, CancellationToken cToken);
    }
}
