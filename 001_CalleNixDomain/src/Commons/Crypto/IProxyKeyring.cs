/*
 * Supplies stored proxy credentials as a username and a password string.
 */
namespace CalleNix.Domain.Commons.Crypto
{
    public interface IProxyKeyring
    {
        string GetUsername();
        string GetPassword();
    }
}
