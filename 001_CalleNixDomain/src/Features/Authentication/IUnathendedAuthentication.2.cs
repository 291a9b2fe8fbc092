/*
 * Declares two async authentications with nullable session results: one works from a print job,
 * the other from quota viewer credentials.
 */
namespace CalleNix.Domain.Features.Authentication;

using CalleNix.Domain.Models;

public interface IUnathendedAuthentication
{
    Task<HostAccessAuthenticateResultToSession?> Authenticate(PrintJob job, CancellationToken cToken);

    Task<HostAccessAuthenticateResultToSession?> AuthenticateQuotaViewer(QuotaViewerCredentials quotaViewerCredentials, CancellationToken cToken);
}
