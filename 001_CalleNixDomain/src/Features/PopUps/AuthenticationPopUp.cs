/*
 * Gets a user's authentication data through a mandatory popup, using PIN entry or domain, user and
 * password entry depending on the job settings. Show throws when the job has no popup client and
 * returns the session-cached answer when it may. Otherwise it goes through GetUserAction to the
 * matching credential method, which builds the popup input and awaits the client. Each fresh
 * answer is stored in the session cache and marked for update.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.Authentication;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings.Host;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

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
        {
            throw new UserActionException("The authentication PopUp is not optional and there is no PopUp client for this user");
        }

        // The cache is bypassed whenever error is non-empty, so a caller passing a failure message
        // always gets a new prompt, and the new answer overwrites the cached one.
        if (string.IsNullOrEmpty(error) && job.SessionMemory.EnabledForThisJob && job.SessionMemory.Cache.AuthPopUpCache != null)
        {
            return job.SessionMemory.Cache.AuthPopUpCache;
        }

        HostUserAuthentication result = await GetUserAction(job, error, cToken);

        if (job.SessionMemory.EnabledForThisJob)
        {

            job.SessionMemory.Cache.AuthPopUpCache = result;
            job.SessionMemory.Cache.UpdatePending = true;
        }

        return result;
    }

    private async Task<List<string>> GetPINCredential(PrintJob job, string error, CancellationToken cToken)
    {
        AuthPopUpInput popUpInput = new(InterfaceType.PIN)
        {
            PopUpExpiration = (int)job.Settings.PopUpExpiration.TotalSeconds,
            JobTitle = job.JobTitle,
            PrinterName = job.PrinterInfo.PrinterName,
            Error = error,
            IsQuotaViewerAuth = job.IsQuotaViewerAuth,
        };

        PopUpResult result = await job.PopupUser.CallPopUp(popUpInput, job.Settings.PopUpExpiration, true, cToken);

        // Returned as a one-element list holding only the PIN.
        return [result.Pin];
    }

    private async Task<List<string>> GetCredentials(PrintJob job, string error, CancellationToken cToken)
    {
        // Domains are fetched again from IAuthenticationDomains each time this input is built.
        AuthPopUpInput popUpInput = new(InterfaceType.Auth)
        {
            PopUpExpiration = (int)job.Settings.PopUpExpiration.TotalSeconds,
            JobTitle = job.JobTitle,
            PrinterName = job.PrinterInfo.PrinterName,
            Domains = authenticationDomains.GetDomains(cToken),
            Error = error,
            IsQuotaViewerAuth = job.IsQuotaViewerAuth,
            EnablePasswordRemember = job.Settings.EnablePasswordRemember
        };

        PopUpResult result = await job.PopupUser.CallPopUp(popUpInput, job.Settings.PopUpExpiration, true, cToken);

        // The list order is fixed as domain, user, password for the UserPassword authentication
        // type.
        return [result.Domain, result.User, result.Password];
    }

    private async Task<HostUserAuthentication> GetUserAction(PrintJob job, string error, CancellationToken cToken)
    {
        if (job.Settings.PinAuthentication)
        {
            HostUserAuthentication result = new HostUserAuthentication
            {
                AuthenticationType = HostAuthType.PIN,
                AuthenticationData = await GetPINCredential(job, error, cToken)
            };

            return result;
        }
        else
        {
            HostUserAuthentication result = new HostUserAuthentication
            {
                AuthenticationType = HostAuthType.UserPassword,
                AuthenticationData = await GetCredentials(job, error, cToken)
            };

            return result;
        }
    }
}
