namespace CalviTor.Patch.Core.Octodiff
{
    /// <summary>
    /// Only named by the delta and signature interfaces; nothing uses it yet.
    /// </summary>
    internal class ChunkSignature
    {
    }
}
