/*
 * Implements IVersionFactory by passing each Create overload to the matching Version constructor
 * and Parse to Version.Parse, so callers get versions through the interface.
 */
namespace CalviTor.Patch.Core.Versioning
{
    public sealed class VersionFactory : IVersionFactory
    {
        public IVersion Create(int major, int minor, int patch) => new Version(major, minor, patch);
        public IVersion Create(string version) => new Version(version);
        public IVersion Create(IVersion version) => new Version(version);
        public IVersion Create() => new Version();

        public IVersion Parse(string text)
        {
            return Version.Parse(text);
        }
    }
}
