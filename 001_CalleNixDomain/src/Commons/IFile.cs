/*
 * Wraps file reads and writes, as text with optional encoding or as raw bytes, plus a checksum of
 * a file's content.
 */
using System.Text;

namespace CalleNix.Domain.Commons
{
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
}
