/*
 * One byte range of a download entry; both offsets are inclusive.
 */
using CalviTor.Patch.Core.Client.IO;

namespace CalviTor.Patch.Core.Client.Advanced.IO.Chunked
{
    public class DownloadableChunk
    {
        public readonly long OffsetStart;
        public readonly long OffsetEnd;
        public readonly DownloadEntry DownloadEntry;
        /// <summary>
        /// The end is inclusive, so offsets 0 to 1048575 give 1048576 bytes.
        /// </summary>
        public long Size => OffsetEnd + 1 - OffsetStart;

        public DownloadableChunk(long offsetStart, long offsetEnd, DownloadEntry entry)
        {
            OffsetStart = offsetStart;
            OffsetEnd = offsetEnd;
            DownloadEntry = entry;
        }
    }
}
