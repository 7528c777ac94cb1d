/*
 * A version made of three integer parts: major, minor and patch.
 */
namespace CalviTor.Patch.Core.Versioning
{
    public interface IVersion
    {
        int Major { get; }
        int Minor { get; }
        int Patch { get; }
    }
}
