/*
 * Creates a new FileSystemWatcher for a path; the caller must dispose it.
 */
using System.IO;

namespace CalleNix.Infra.Commons;

public class FileSystemWatcherFactory : IFileSystemWatcherFactory
{
	public FileSystemWatcher Create(string path)
	{
		return new FileSystemWatcher(path);
	}
}
