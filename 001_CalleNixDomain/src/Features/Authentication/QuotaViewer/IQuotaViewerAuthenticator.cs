/*
 * Authenticates quota viewer credentials using the ASP.NET Core connection info of the request.
 */
using Microsoft.AspNetCore.Http;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Authentication.QuotaViewer;

public interface IQuotaViewerAuthenticator
{
    Task<QuotaViewerResult> Authenticate(QuotaViewerCredentials cred, ConnectionInfo conn, CancellationToken cToken);
}
