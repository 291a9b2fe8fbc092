/*
 * Implements IFileSystem by forwarding each member to one File, Directory or FileInfo call, with
 * no checks of its own.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using CalleNix.Domain.Commons;

namespace CalleNix.Infra.Commons;

[ExcludeFromCodeCoverage]
public class FileSystem : IFileSystem
{
	public bool FileExists(string path)
	{
		return File.Exists(path);
	}

	public void DeleteFile(string path)
	{
		// File.Delete does not throw when the file is already missing.
		File.Delete(path);
	}

	public void CreateDirectory(string path)
	{
		// Missing parent directories are created too, and an existing directory is left as it is.
		Directory.CreateDirectory(path);
	}

	public bool DirectoryExists(string path)
	{
		return Directory.Exists(path);
	}

	public void Copy(string sourceFileName, string destFileName, bool overwrite)
	{
		File.Copy(sourceFileName, destFileName, overwrite);
	}

	public string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
	{
		return Directory.GetFiles(path, searchPattern, searchOption);
	}

	/// <summary>
	/// Moves a file; an existing destination is not replaced.
	/// </summary>
	public void Move(string source, string dest)
	{
		File.Move(source, dest);
	}

	public long GetFileSize(string path)
	{
		// FileInfo.Length throws FileNotFoundException for a missing file.
		return new FileInfo(path).Length;
	}
}
