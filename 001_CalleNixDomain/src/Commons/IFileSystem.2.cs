/*
 * File and directory operations: existence checks, delete, create directory, copy with an
 * overwrite flag, move, file search with a pattern, and file size.
 */
namespace CalleNix.Domain.Commons;

public interface IFileSystem
{
    bool FileExists(string path);
    void DeleteFile(string path);

    void CreateDirectory(string path);
    bool DirectoryExists(string path);

    void Copy(string sourceFileName, string destFileName, bool overwrite);

    string[] GetFiles(string path, string searchPattern, SearchOption searchOption);

    void Move(string source, string dest);

    long GetFileSize(string path);
}
