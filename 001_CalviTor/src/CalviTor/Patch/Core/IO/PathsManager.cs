using System.IO;

namespace CalviTor.Patch.Core.IO
{
    public static class PathsManager
    {
        /// <summary>
        /// Relative paths from a build definition use '/', which is turned into the system's
        /// separator.
        /// </summary>
        public static string Combine(string path1, string path2)
        {
            return Path.Combine(path1, path2.Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
