/*
 * Two yes/no checks on a driver name: an exception check and a blacklist check.
 */
namespace CalleNix.Domain.Commons.Validators
{
    public interface IDriverExceptionValidator
    {
        bool ValidateDriverException(string driver);
        bool ValidateBlacklistedDriver(string driver);
    }
}
