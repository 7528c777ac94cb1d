/*
 * Downloads each entry in turn into a ".part" file beside its destination, resuming with an HTTP
 * Range request when an earlier part is shorter than the file, then moves the part over the
 * destination. Download runs the retry loop and turns DownloadFile's running byte totals into
 * deltas for onChunkDownloaded. Cancel sets the shared volatile flag and aborts the request that
 * DownloadFile stored in _request. The completion event and the speed meter reset happen only once
 * every entry has succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using CalviTor.Patch.Core.Client.IO;

namespace CalviTor.Patch.Core.Client.Advanced.IO
{
    /// <summary>
    /// Downloads one file after another into "&lt;file&gt;.part" and resumes a part left by an earlier
    /// run with a Range request. Each file gets Settings.PatchDownloadAttempts tries.
    /// </summary>
    public class SmartDownloader : FileDownloader
    {
        private readonly UpdatingContext _context;
        private volatile bool _cancelled;
        private volatile HttpWebRequest _request;

        public SmartDownloader(UpdatingContext context) : base(context.FileSystem)
        {
            _context = context;
        }

        public override void Download(List<DownloadEntry> entries, Action<DownloadEntry> onEntryStarted, Action<long> onChunkDownloaded, Action<DownloadEntry> onEntryCompleted)
        {
            _cancelled = false;
            foreach (var entry in entries)
            {
                onEntryStarted?.Invoke(entry);
                // Bytes of this entry already reported, so a retry does not count them twice.
                long reported = 0;
                // The loop has no bound of its own; it ends by break on success, or the exception
                // escapes when cancelled or on the last attempt. With 3 attempts, failures on
                // tries 1 and 2 are logged and retried, while a failure on try 3 leaves this
                // method and skips later entries.
                for (var attempt = 1; ; attempt++)
                {
                    try
                    {
                        DownloadFile(entry, done =>
                        {
                            // done is the current attempt's running total, so only growth past the
                            // last report is passed on. If attempt one reached 40000 bytes and
                            // attempt two resumes there, its first report of 40000 adds nothing
                            // and 50000 then adds 10000.
                            if (done > reported)
                            {
                                onChunkDownloaded?.Invoke(done - reported);
                                reported = done;
                            }
                        });
                        break;
                    }
                    catch (Exception e) when (!_cancelled && attempt < _context.Settings.PatchDownloadAttempts)
                    {
                        _context.Logger.Warning($"Download of {entry.RemoteUrl} failed ({e.Message}), retrying.");
                    }
                }
                onEntryCompleted?.Invoke(entry);
            }
            OnDownloadComplete();
            DownloadSpeedMeter.Reset();
        }

        private void DownloadFile(DownloadEntry entry, Action<long> onProgress)
        {
            var partFile = entry.DestinationFile + ".part";
            Directory.CreateDirectory(Path.GetDirectoryName(partFile));
            long existing = File.Exists(partFile) ? new FileInfo(partFile).Length : 0;
            // A part that is already complete (or longer) cannot be resumed; it is fetched again.
            if (existing >= entry.Definition.Size)
            {
                existing = 0;
            }

            var request = WebRequest.CreateHttp(DownloaderHelper.UrlEncode(entry.RemoteUrl));
            // Asks only for bytes from the part's length to the end.
            if (existing > 0)
            {
                request.AddRange(existing);
            }
            // Kept so that Cancel, called from another thread, can abort this request.
            _request = request;
            using (var response = (HttpWebResponse) request.GetResponse())
            using (var input = response.GetResponseStream())
            {
                // A server that ignores Range sends the whole file.
                if (response.StatusCode != HttpStatusCode.PartialContent)
                {
                    // The full body will be written, so the part is recreated with FileMode.Create
                    // rather than appended to.
                    existing = 0;
                }
                // Reports the resumed bytes before any new ones arrive.
                onProgress(existing);
                using (var output = new FileStream(partFile, existing > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                {
                    var buffer = new byte[64 * 1024];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (_cancelled)
                        {
                            throw new OperationCanceledException("Download aborted.");
                        }
                        output.Write(buffer, 0, read);
                        existing += read;
                        DownloadSpeedMeter.UpdateDownloadSpeed(read);
                        onProgress(existing);
                    }
                }
            }

            // File.Move throws when the target exists, so an old copy is deleted first.
            if (File.Exists(entry.DestinationFile))
            {
                File.Delete(entry.DestinationFile);
            }
            File.Move(partFile, entry.DestinationFile);
        }

        /// <summary>
        /// Aborts the running request; the download then fails with a message containing "abort".
        /// </summary>
        public override void Cancel()
        {
            _cancelled = true;
            _request?.Abort();
        }
    }
}
