// Replaces the Downloader package's DownloadConfiguration and event args (namespace Downloader):
// the options and event data DownloadService uses.
using System;

namespace Downloader
{
    public class DownloadConfiguration
    {
        public int ChunkCount { get; set; } = 1;
        public bool ParallelDownload { get; set; }
    }

    public class DownloadStartedEventArgs : EventArgs
    {
        public DownloadStartedEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }

    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public DownloadProgressChangedEventArgs(float progressPercentage)
        {
            ProgressPercentage = progressPercentage;
        }

        public float ProgressPercentage { get; }
    }
}
