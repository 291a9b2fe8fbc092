/*
 * Decides whether a print job's user appears on an exception list.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons.Validators;

/// <inheritdoc cref="IUserExceptionValidator" />
public class UserExceptionValidator : IUserExceptionValidator
{
    /// <inheritdoc cref="IUserExceptionValidator.IsUserException" />
    public bool IsUserException(PrintJob job, List<User> exceptionList)
    {
        // Find yields null when nothing matches, and name and domain must both match ignoring
        // case, so "ADMIN" in "CORP" matches "admin" in "corp".
        return exceptionList.Find(u =>
            u.Name.Equals(
                job.UserInfo.Name,
                StringComparison.InvariantCultureIgnoreCase
            )
            && u.Domain.Equals(
                job.UserInfo.Domain,
                StringComparison.InvariantCultureIgnoreCase
            )) != null;
    }
}
