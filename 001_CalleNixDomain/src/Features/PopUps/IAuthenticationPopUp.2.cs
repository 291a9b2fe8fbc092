/*
 * Declares an async prompt, given a job and error text, that returns a nullable
 * HostUserAuthentication.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.PopUps;

public interface IAuthenticationPopUp
{
    Task<HostUserAuthentication?> Show(PrintJob job, string error, CancellationToken cToken);
}
