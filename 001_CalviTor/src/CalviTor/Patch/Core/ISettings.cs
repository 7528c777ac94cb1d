/*
 * Settings that can describe themselves as a string for debugging.
 */
namespace CalviTor.Patch.Core
{
    public interface ISettings
    {
        string ToDebugString();
    }
}
