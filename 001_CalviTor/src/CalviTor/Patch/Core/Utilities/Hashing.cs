using System.IO;
using System.Security.Cryptography;
using System.Text;
using CalviTor.Patch.Core.IO;

namespace CalviTor.Patch.Core.Utilities
{
    public static class Hashing
    {
        /// <summary>
        /// The MD5 of the file's content as lower-case hex, the format of the hashes in a build
        /// definition.
        /// </summary>
        public static string GetFileHash(string filePath, IFileSystem fileSystem)
        {
            using (var stream = fileSystem.GetFileStream((FilePath) filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(stream);
                var text = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    text.Append(b.ToString("x2"));
                }
                return text.ToString();
            }
        }
    }
}
