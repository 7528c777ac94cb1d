/*
 * Turns text into an object of the type the caller names.
 */
namespace CalviTor.Patch.Core.Serializing
{
    public interface ISerializer
    {
        T Deserialize<T>(string text);
    }
}
