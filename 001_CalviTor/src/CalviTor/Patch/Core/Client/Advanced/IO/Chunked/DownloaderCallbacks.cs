/*
 * Bundles the three download progress callbacks into one immutable value.
 */
using System;
using CalviTor.Patch.Core.Client.IO;

namespace CalviTor.Patch.Core.Client.Advanced.IO.Chunked
{
    public readonly struct DownloaderCallbacks
    {
        public readonly Action<DownloadEntry> OnEntryStarted;
        public readonly Action<DownloadEntry> OnEntryCompleted;
        public readonly Action<long> OnChunkDownloaded;

        /// <summary>
        /// The parameter order here is started, completed, chunk, which differs from Download's
        /// started, chunk, completed.
        /// </summary>
        public DownloaderCallbacks(
            Action<DownloadEntry> entryStarted,
            Action<DownloadEntry> entryCompleted,
            Action<long> chunkDownloaded)
        {
            OnChunkDownloaded = chunkDownloaded;
            OnEntryCompleted = entryCompleted;
            OnEntryStarted = entryStarted;
        }
    }
}
