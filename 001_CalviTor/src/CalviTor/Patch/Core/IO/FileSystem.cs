using System;
using System.IO;

namespace CalviTor.Patch.Core.IO
{
    /// <summary>
    /// IFileSystem on the local disk.
    /// </summary>
    public class FileSystem : IFileSystem
    {
        public FilePath GetDirectoryPath(FilePath path) => new FilePath(Path.GetDirectoryName(path.FullPath));

        public void CreateDirectory(FilePath path) => Directory.CreateDirectory(path.FullPath);

        public Stream GetFileStream(FilePath path, FileMode mode, FileAccess access, FileShare share) =>
            new FileStream(path.FullPath, mode, access, share);

        public string CombinePaths(string path1, string path2) => PathsManager.Combine(path1, path2);

        public void SetFileAttributes(string path, FileAttributes attributes) => File.SetAttributes(path, attributes);

        /// <summary>
        /// Times from the build definition are UTC; an unspecified kind is taken as local time.
        /// </summary>
        public void SetLastWriteTime(string path, DateTime time) => File.SetLastWriteTimeUtc(path, time.ToUniversalTime());
    }
}
