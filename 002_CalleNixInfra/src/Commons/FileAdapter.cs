/*
 * Implements IFile by forwarding each call to the static System.IO.File methods, with a SHA-256
 * checksum helper added on top.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using CalleNix.Domain.Commons;

namespace CalleNix.Infra.Commons;

[ExcludeFromCodeCoverage]
public class FileAdapter : IFile
{
	/// <summary>
	/// Without an encoding, File detects one from a byte order mark and otherwise reads UTF-8.
	/// </summary>
	public string ReadAllText(string path)
	{
		return File.ReadAllText(path);
	}

	public string ReadAllText(string path, Encoding encoding)
	{
		return File.ReadAllText(path, encoding);
	}

	public byte[] ReadAllBytes(string path)
	{
		return File.ReadAllBytes(path);
	}

	/// <summary>
	/// An existing file is overwritten and a missing one is created.
	/// </summary>
	public void WriteAllText(string path, string contents)
	{
		File.WriteAllText(path, contents);
	}

	public void WriteAllText(string path, string contents, Encoding encoding)
	{
		File.WriteAllText(path, contents, encoding);
	}

	public void WriteAllBytes(string path, byte[] bytes)
	{
		File.WriteAllBytes(path, bytes);
	}

	/// <summary>
	/// SHA-256 of the file's bytes, as uppercase hex pairs joined by dashes like the printer
	/// checksums.
	/// </summary>
	public string GetChecksum(string path)
	{
		using FileStream stream = File.OpenRead(path);
		using SHA256 sha256 = SHA256.Create();
		// A 32-byte hash gives 32 hex pairs and 31 dashes, so the result is always 95 characters,
		// such as "0A-1B-…".
		return BitConverter.ToString(sha256.ComputeHash(stream));
	}
}
