/*
 * Abstracts the file operations the patch core needs: directories, opened streams, path joining,
 * attributes and write times.
 */
using System;
using System.IO;

namespace CalviTor.Patch.Core.IO
{
    public interface IFileSystem
    {
        FilePath GetDirectoryPath(FilePath path);
        void CreateDirectory(FilePath path);
        Stream GetFileStream(FilePath path, FileMode mode, FileAccess access, FileShare share);
        string CombinePaths(string path1, string path2);
        void SetFileAttributes(string path, FileAttributes attributes);
        void SetLastWriteTime(string path, DateTime time);
    }
}
