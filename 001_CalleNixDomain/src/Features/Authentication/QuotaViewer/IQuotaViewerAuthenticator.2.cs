/*
 * Declares async authentication from quota viewer credentials and the ASP.NET Core ConnectionInfo.
 */
using Microsoft.AspNetCore.Http;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Authentication.QuotaViewer;

public interface IQuotaViewerAuthenticator
{
    Task<QuotaViewerResult> Authenticate(QuotaViewerCredentials cred, ConnectionInfo conn, CancellationToken cToken);
}
