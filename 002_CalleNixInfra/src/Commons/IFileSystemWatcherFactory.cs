/*
 * Declares one method returning a FileSystemWatcher for a given path.
 */
namespace CalleNix.Infra.Commons;

public interface IFileSystemWatcherFactory
{
    FileSystemWatcher Create(string path);
}
