using System;
using System.Collections.Generic;
using System.Net;
using CalviTor.Patch.Core.IO;

namespace CalviTor.Patch.Core.Client.IO
{
    /// <summary>
    /// Base of the downloaders. Download and DownloadString block until they are done, so they
    /// must not run on the main thread.
    /// </summary>
    public abstract class FileDownloader
    {
        protected readonly IFileSystem FileSystem;

        public IDownloadSpeedMeter DownloadSpeedMeter { get; } = new DownloadSpeedMeter();

        /// <summary>
        /// Raised after a batch in which every entry succeeded.
        /// </summary>
        public virtual event EventHandler DownloadComplete;

        protected FileDownloader(IFileSystem fileSystem)
        {
            FileSystem = fileSystem;
        }

        public abstract void Download(List<DownloadEntry> entries, Action<DownloadEntry> onEntryStarted, Action<long> onChunkDownloaded, Action<DownloadEntry> onEntryCompleted);

        public virtual string DownloadString(DownloadEntry entry)
        {
            using (var client = new WebClient())
            {
                client.Encoding = System.Text.Encoding.UTF8;
                return client.DownloadString(DownloaderHelper.UrlEncode(entry.RemoteUrl));
            }
        }

        public abstract void Cancel();

        protected void OnDownloadComplete()
        {
            DownloadComplete?.Invoke(this, EventArgs.Empty);
        }
    }
}
