/*
 * Declares the call that returns this machine's strong name string.
 */
namespace CalleNix.Domain.Commons.Computer
{
    public interface IStrongNameCreator
    {
        string Create();
    }
}
