/*
 * Named hash algorithm with a fixed output length that hashes either a stream or a byte-array
 * slice.
 */
using System.IO;

namespace CalviTor.Patch.Core.Octodiff
{
    internal interface IHashAlgorithm
    {
        string Name { get; }
        int HashLength { get; }

        byte[] ComputeHash(Stream stream);
        byte[] ComputeHash(byte[] buffer, int offset, int length);
    }
}
