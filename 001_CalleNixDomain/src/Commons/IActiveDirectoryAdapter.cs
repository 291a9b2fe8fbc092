/*
 * Returns the domain name of the computer as a string.
 */
namespace CalleNix.Domain.Commons
{
    public interface IActiveDirectoryAdapter
    {
        string GetComputerDomain();
    }
}
