/*
 * Delta sink that takes metadata (hash algorithm and expected new-file hash), copy and data
 * commands, and a Finish call.
 */
using System.IO;

namespace CalviTor.Patch.Core.Octodiff
{
    internal interface IDeltaWriter
    {
        void WriteMetadata(IHashAlgorithm hashAlgorithm, byte[] expectedNewFileHash);
        void WriteCopyCommand(DataRange segment);
        void WriteDataCommand(Stream source, long offset, long length);
        void Finish();
    }
}
