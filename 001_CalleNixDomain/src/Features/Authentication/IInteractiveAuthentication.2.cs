/*
 * Declares async authentication of a print job that returns a nullable session result.
 */
namespace CalleNix.Domain.Features.Authentication;

using CalleNix.Domain.Models;

public interface IInteractiveAuthentication
{
    Task<HostAccessAuthenticateResultToSession?> Authenticate(PrintJob job, CancellationToken cToken);
}
