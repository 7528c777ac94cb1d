/*
 * Default chunked downloader settings: 1 MiB chunks up to 8 MiB, 10 retries, at least 32 tasks.
 */
using System;

namespace CalviTor.Patch.Core.Client.Advanced.IO.Chunked
{
    public class ChunkedDownloaderSettings
    {
        public long ChunkSize { get; set; }
        public long MaxChunkSize { get; set; }
        public int TasksAmount { get; set; }
        public int MaxDownloadRetries { get; set; }
        public int DelayForRetry { get; set; }

        public ChunkedDownloaderSettings()
        {
            ChunkSize = 1 * 1024 * 1024; // 1MB
            MaxChunkSize = 8 * ChunkSize; // 8MB

            // For example, 4 processors give 16, raised to 32; 16 processors give 64.
            TasksAmount = Math.Max(32, Environment.ProcessorCount * 4);
            MaxDownloadRetries = 10;
            DelayForRetry = 50;
        }
    }
}
