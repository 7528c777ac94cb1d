namespace CalviTor.Patch.Core.Octodiff
{
    /// <summary>
    /// Only named by ISignatureWriter; nothing uses it yet.
    /// </summary>
    internal interface IRollingChecksum
    {
    }
}
