/*
 * Holds the chunk storage and callbacks that each DownloaderContext references.
 */
namespace CalviTor.Patch.Core.Client.Advanced.IO.Chunked
{
    public class DownloaderSharedContext
    {
        public ChunkStorage ChunkStorage { get; set; }
        public DownloaderCallbacks Callbacks { get; set; }
    }
}
