/*
 * Signature sink that takes metadata (the hash and rolling checksum algorithms plus hash bytes)
 * and then per-chunk signatures.
 */
namespace CalviTor.Patch.Core.Octodiff
{
    internal interface ISignatureWriter
    {
        void WriteMetadata(IHashAlgorithm hashAlgorithm, IRollingChecksum rollingChecksumAlgorithm, byte[] hash);
        void WriteChunk(ChunkSignature signature);
    }
}
