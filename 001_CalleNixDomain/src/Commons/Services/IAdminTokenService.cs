/*
 * Returns the admin token as a string and takes no parameters.
 */
namespace CalleNix.Domain.Commons.Services;

public interface IAdminTokenService
{
    string GetAdminToken();
}
