/*
 * File content access: read or write text with an optional encoding, read or write raw bytes, and
 * get a checksum string for a path.
 */
namespace CalleNix.Domain.Commons;

using System.Text;

public interface IFile
{
    string ReadAllText(string path);
    string ReadAllText(string path, Encoding encoding);

    byte[] ReadAllBytes(string path);

    void WriteAllText(string path, string contents);
    void WriteAllText(string path, string contents, Encoding encoding);

    void WriteAllBytes(string path, byte[] bytes);

    string GetChecksum(string path);
}
