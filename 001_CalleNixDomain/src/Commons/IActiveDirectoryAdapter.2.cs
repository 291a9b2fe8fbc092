/*
 * Returns the name of the domain the computer belongs to.
 */
namespace CalleNix.Domain.Commons;

public interface IActiveDirectoryAdapter
{
    string GetComputerDomain();
}
