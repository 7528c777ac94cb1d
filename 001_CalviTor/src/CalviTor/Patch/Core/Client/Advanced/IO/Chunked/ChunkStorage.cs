using System.Collections.Generic;
using CalviTor.Patch.Core.Client.IO;

namespace CalviTor.Patch.Core.Client.Advanced.IO.Chunked
{
    /// <summary>
    /// The chunks of one download, handed out to the workers in file order. An empty file is one
    /// chunk of size 0. Thread-safe.
    /// </summary>
    public class ChunkStorage
    {
        private readonly Queue<DownloadableChunk> _chunks = new Queue<DownloadableChunk>();
        private readonly Dictionary<DownloadEntry, int> _remaining = new Dictionary<DownloadEntry, int>();

        public int Count { get; }

        public ChunkStorage(List<DownloadEntry> entries, long chunkSize)
        {
            foreach (var entry in entries)
            {
                var size = entry.Definition.Size;
                var count = 0;
                var offset = 0L;
                do
                {
                    var end = System.Math.Min(offset + chunkSize, size) - 1;
                    _chunks.Enqueue(new DownloadableChunk(offset, end, entry));
                    offset = end + 1;
                    count++;
                } while (offset < size);
                _remaining[entry] = count;
                Count += count;
            }
        }

        public bool TryTake(out DownloadableChunk chunk)
        {
            lock (_chunks)
            {
                chunk = _chunks.Count > 0 ? _chunks.Dequeue() : null;
                return chunk != null;
            }
        }

        /// <summary>
        /// True when this was the entry's last outstanding chunk.
        /// </summary>
        public bool MarkDone(DownloadableChunk chunk)
        {
            lock (_chunks)
            {
                return --_remaining[chunk.DownloadEntry] == 0;
            }
        }
    }
}
