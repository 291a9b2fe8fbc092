/*
 * Returns true when the exception list has a user whose name and domain both equal the job's,
 * ignoring case. An empty list returns false.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons.Validators
{
    public class UserExceptionValidator : IUserExceptionValidator
    {
        public bool IsUserException(PrintJob job, List<User> exceptionList)
        {
            return exceptionList.Find(u => u.Name.Equals(job.UserInfo.Name, StringComparison.InvariantCultureIgnoreCase) && u.Domain.Equals(job.UserInfo.Domain, StringComparison.InvariantCultureIgnoreCase)) != null;
        }
    }
}
