namespace CalviTor.Patch.Core.IO
{
    /// <summary>
    /// A full file path. Destination files are plain strings, so they are cast to this explicitly.
    /// </summary>
    public readonly struct FilePath
    {
        public readonly string FullPath;

        public FilePath(string fullPath)
        {
            FullPath = fullPath;
        }

        public static explicit operator FilePath(string path) => new FilePath(path);

        public override string ToString() => FullPath;
    }
}
