/*
 * Declares a boolean check of a print job against a user list supplied by the caller.
 */
using CalleNix.Domain.Models;
namespace CalleNix.Domain.Commons.Validators;

public interface IUserExceptionValidator
{
    bool IsUserException(PrintJob job, List<User> exceptionList);
}
