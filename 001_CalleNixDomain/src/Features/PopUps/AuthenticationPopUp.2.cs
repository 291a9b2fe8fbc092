/*
 * Asks the user for credentials through the popup client and returns them as a
 * HostUserAuthentication. Depending on job settings this is either a PIN or a domain, user and
 * password. Show requires a popup client and reuses a cached answer only when no error is being
 * reported. Otherwise it calls GetUserAction and stores the new answer in session memory. The
 * domain list for the password form comes from the injected IAuthenticationDomains.
 */
using Microsoft.Extensions.DependencyInjection;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.Authentication;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings.Host;
using CalleNix.Domain.Models.Settings.User;
using System.Text.Json;

namespace CalleNix.Domain.Features.PopUps;

public class AuthenticationPopUp : IAuthenticationPopUp
{
    private readonly IAuthenticationDomains authenticationDomains;

    public AuthenticationPopUp(IAuthenticationDomains authenticationDomains)
    {
        this.authenticationDomains = authenticationDomains;
    }

    public async Task<HostUserAuthentication> Show(PrintJob job, string error, CancellationToken cToken)
    {
        if (job.PopupUser == null)
            throw new UserActionException("The authentication PopUp is not optional and there is no PopUp client for this user");

        // A non-empty error bypasses the cache, so a retry after a failed authentication prompts
        // again and then overwrites the cached answer.
        if (string.IsNullOrEmpty(error) && job.SessionMemory.EnabledForThisJob && job.SessionMemory.Cache.AuthPopUpCache != null)
            return job.SessionMemory.Cache.AuthPopUpCache;

        var user = await GetUserAction(job, error, cToken);

        if (job.SessionMemory.EnabledForThisJob)
        {
            job.SessionMemory.Cache.AuthPopUpCache = user;
            job.SessionMemory.Cache.UpdatePending = true;
        }

        return user;
    }

    /// <summary>
    /// Returns a single-element list that holds only the PIN. Passing true as sensitiveData keeps
    /// the reply out of the debug log.
    /// </summary>
    private async Task<List<string>> GetPINCredential(PrintJob job, string error, CancellationToken cToken)
    {
        var popUpInput = new AuthPopUpInput(CalleNix.Domain.Models.InterfaceType.PIN)
        {
            PopUpExpiration = (int)job.Settings.PopUpExpiration.TotalSeconds,
            JobTitle = job.JobTitle,
            PrinterName = job.PrinterInfo.PrinterName,
            Error = error,
            IsQuotaViewerAuth = job.IsQuotaViewerAuth
        };

        var user = await job.PopupUser.CallPopUp(popUpInput, job.Settings.PopUpExpiration, true, cToken);

        return [user.Pin];
    }

    /// <summary>
    /// AuthenticationData is ordered domain, user, password, so consumers that read it by position
    /// depend on this order.
    /// </summary>
    private async Task<List<string>> GetCredentials(PrintJob job, string error, CancellationToken cToken)
    {
        var popUpInput = new AuthPopUpInput(CalleNix.Domain.Models.InterfaceType.Auth)
        {
            PopUpExpiration = (int)job.Settings.PopUpExpiration.TotalSeconds,
            JobTitle = job.JobTitle,
            PrinterName = job.PrinterInfo.PrinterName,
            Domains = authenticationDomains.GetDomains(cToken, false),
            Error = error,
            IsQuotaViewerAuth = job.IsQuotaViewerAuth,
            EnablePasswordRemember = job.Settings.EnablePasswordRemember
        };

        var user = await job.PopupUser.CallPopUp(popUpInput, job.Settings.PopUpExpiration, true, cToken);

        return [user.Domain, user.User, user.Password];
    }

    private async Task<HostUserAuthentication> GetUserAction(PrintJob job, string error, CancellationToken cToken)
    {
        // Before re-prompting after an error, waits two seconds. That delay can be cancelled
        // through cToken.
        if (!string.IsNullOrWhiteSpace(error))
            await Task.Delay(TimeSpan.FromSeconds(2), cToken);

        // PinAuthentication picks the PIN form. Any other setting falls through to the user and
        // password form.
        if (job.Settings.PinAuthentication)
            return new HostUserAuthentication { AuthenticationType = HostAuthType.PIN, AuthenticationData = await GetPINCredential(job, error, cToken) };

        return new HostUserAuthentication { AuthenticationType = HostAuthType.UserPassword, AuthenticationData = await GetCredentials(job, error, cToken) };
    }
}
