using System.IO;

namespace CalviTor.Patch.Core.IO
{
    public static class FilesManager
    {
        /// <summary>
        /// Gives the trimmed absolute form of a path. An empty path throws, as Path.GetFullPath does.
        /// </summary>
        public static string SanitizePath(string path)
        {
            return Path.GetFullPath(path.Trim());
        }
    }
}
