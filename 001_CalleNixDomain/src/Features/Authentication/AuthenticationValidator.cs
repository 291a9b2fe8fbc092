/*
 * Decides whether a print job must be authenticated. It returns false, with a debug log of the
 * reason, on the first of three checks that hits, in this order: authentication is off in the job
 * settings, the user's domain is in the domain exception list, or the user-exception validator
 * matches the user. Otherwise it returns true.
 */
using System;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Validators;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Authentication;

public class AuthenticationValidator : IAuthenticationValidator
{
    private readonly IUserExceptionValidator userExceptionValidator;

    public AuthenticationValidator(IUserExceptionValidator userExceptionValidator)
    {
        this.userExceptionValidator = userExceptionValidator;
    }
    public bool AuthenticationEnabled(PrintJob job)
    {
        if (!VerifySettings(job))
        {
            JobContext.Logger.Debug("Authentication is disabled");
            return false;
        }

        if (IsDomainException(job))
        {
            JobContext.Logger.Debug("Authentication is disabled for domain {0}", job.UserInfo.Domain);
            return false;
        }

        if (this.userExceptionValidator.IsUserException(job, job.Settings.AuthenticationUserException))
        {
            JobContext.Logger.Debug("Authentication is disabled for user {0}@{1}", job.UserInfo.Name, job.UserInfo.Domain);
            return false;
        }

        return true;
    }
    private static bool VerifySettings(PrintJob job)
    {
        // A non-null ForceLocalAuthentication overrides EnableAuthentication either way. Null
        // falls back to EnableAuthentication.
        return job.Settings.ForceLocalAuthentication ?? job.Settings.EnableAuthentication;
    }

    private static bool IsDomainException(PrintJob job)
    {
        // Matches the domain ignoring case with invariant culture. Find returns null when no entry
        // matches. The exception list must be non-null, or Find throws.
        return job.Settings.AuthenticationDomainException.Find(d => d.Equals(job.UserInfo.Domain, StringComparison.InvariantCultureIgnoreCase)) != null;
    }
}
