namespace CalviTor.Patch.Core.Versioning
{
    /// <summary>
    /// A "major.minor.patch" version. Missing parts read as 0, so "2" is 2.0.0. It must stay out of
    /// the global namespace, where it would hide System.Version.
    /// </summary>
    public class Version : IVersion
    {
        public int Major { get; }
        public int Minor { get; }
        public int Patch { get; }

        public Version(int major, int minor, int patch)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
        }

        public Version(string version) : this(Parse(version))
        {
        }

        public Version(IVersion version) : this(version.Major, version.Minor, version.Patch)
        {
        }

        public Version() : this(0, 0, 0)
        {
        }

        /// <summary>
        /// A part that is not a number throws FormatException.
        /// </summary>
        public static Version Parse(string text)
        {
            var parts = text.Trim().Split('.');
            return new Version(
                int.Parse(parts[0]),
                parts.Length > 1 ? int.Parse(parts[1]) : 0,
                parts.Length > 2 ? int.Parse(parts[2]) : 0);
        }

        public override string ToString() => $"{Major}.{Minor}.{Patch}";
    }
}
