using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Validators;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.Authentication;

/// <summary>
/// Provides methods to validate if agent should go throught the authentication process
/// </summary>
public class AuthenticationValidator : IAuthenticationValidator
{
    private readonly IUserExceptionValidator userExceptionValidator;

    /// <summary>
    /// Initializes a new instance of the <see cref="AuthenticationValidator"/> class.
    /// Constructs an instance of AuthenticationValidator, used to invoke verifications regarding normal authentication
    /// </summary>
    /// <param name="userExceptionValidator"></param>
    public AuthenticationValidator(IUserExceptionValidator userExceptionValidator)
    {
        this.userExceptionValidator = userExceptionValidator;
    }

    /// <summary>
    /// Returns if AuthenticationStep should be called_
    /// </summary>
    /// <returns>true if authentication step should be called. Otherwise, false.</returns>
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

        if (userExceptionValidator.IsUserException
            (
                job,
                job.Settings.AuthenticationUserException
            ))
        {
            JobContext.Logger.Debug("Authentication is disabled for user {0}@{1}", job.UserInfo.Name, job.UserInfo.Domain);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Verifies if authentication is enabled by settings for the given printer
    /// </summary>
    /// <returns>true for enabled, otherwise false</returns>
    private static bool VerifySettings(PrintJob job) => job.Settings.ForceLocalAuthentication ?? job.Settings.EnableAuthentication;

    /// <summary>
    /// Verifies if the user's domain is an exception for the given printer
    /// </summary>
    /// <returns>true if the domain is an exception, otherwise false</returns>
    private static bool IsDomainException(PrintJob job)
    {
        // Case-insensitive invariant comparison, so "CORP" matches "corp". A null user domain
        // matches nothing.
        return job.Settings.AuthenticationDomainException.Find(d => d.Equals(job.UserInfo.Domain, StringComparison.InvariantCultureIgnoreCase)) != null;
    }
}
