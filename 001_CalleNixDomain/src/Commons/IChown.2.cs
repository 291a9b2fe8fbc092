/*
 * Changes a file's owner and group; the file path is the last argument.
 */
namespace CalleNix.Domain.Commons;

public interface IChown
{
    public void ChangeOwner(string owner, string group, string file);
}
