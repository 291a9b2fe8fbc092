/*
 * Declares two boolean checks, each taking a driver name string.
 */
namespace CalleNix.Domain.Commons.Validators;

public interface IDriverExceptionValidator
{
    bool ValidateDriverException(string driver);
    bool ValidateBlacklistedDriver(string driver);
}
