/*
 * Changes a file's owning user and group; the file path is the last argument.
 */
namespace CalleNix.Domain.Commons
{
    public interface IChown
    {
        void ChangeOwner(string owner, string group, string file);
    }
}
