/*
 * Tells whether a job's user appears in a given exception list of users.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons.Validators
{
    public interface IUserExceptionValidator
    {
        bool IsUserException(PrintJob job, List<User> exceptionList);
    }
}
