/*
 * Wraps file and directory existence checks, deletion, copy, move, directory creation, pattern
 * search and size lookup. StrongNameCreator uses it to test for its file.
 */
namespace CalleNix.Domain.Commons
{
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
}
