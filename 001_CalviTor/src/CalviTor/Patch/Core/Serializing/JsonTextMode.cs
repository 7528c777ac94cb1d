/*
 * Two layouts for JSON text output: compact or indented, with Compact as zero.
 */
namespace CalviTor.Patch.Core.Serializing
{
    public enum JsonTextMode
    {
        Compact,
        Indent
    }
}
