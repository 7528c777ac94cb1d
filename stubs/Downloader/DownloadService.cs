// Replaces the Downloader package's DownloadService (namespace Downloader): downloads a URL into a
// file over HttpWebRequest, in ChunkCount byte ranges (in parallel when ParallelDownload), or in one
// piece when the server does not answer a Range request with 206. Events are raised on worker
// threads; DownloadFileCompleted also reports a failure (Error) or a cancel (Cancelled), after which
// the incomplete file is deleted.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Downloader
{
    public class DownloadService
    {
        private readonly DownloadConfiguration options;
        /// <summary>
        /// Request settings come from a new RequestConfiguration, not from the configuration passed
        /// to the constructor as in the Downloader package.
        /// </summary>
        private readonly RequestConfiguration requestOptions = new RequestConfiguration();
        private readonly ConcurrentDictionary<HttpWebRequest, bool> requests = new ConcurrentDictionary<HttpWebRequest, bool>();
        private readonly object sync = new object();
        private Task download = Task.CompletedTask;
        private DownloadStatus status;
        private Exception error;
        private long received;
        private long total;

        public event EventHandler<DownloadStartedEventArgs> DownloadStarted;
        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
        public event EventHandler<AsyncCompletedEventArgs> DownloadFileCompleted;

        public DownloadService(DownloadConfiguration options)
        {
            this.options = options;
        }

        public Task DownloadFileTaskAsync(string url, string fileName)
        {
            status = DownloadStatus.Running;
            return download = Task.Factory.StartNew(() => Download(url, fileName), TaskCreationOptions.LongRunning);
        }

        public Task CancelTaskAsync()
        {
            End(DownloadStatus.Stopped);
            return download;
        }

        private void Download(string url, string fileName)
        {
            error = null;
            received = 0;
            total = -1;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
                DownloadStarted?.Invoke(this, new DownloadStartedEventArgs(fileName));
                var probe = Create(url);
                probe.AddRange(0L, 0L);
                using (var response = (HttpWebResponse)probe.GetResponse())
                using (var file = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                {
                    var range = Regex.Match(response.Headers[HttpResponseHeader.ContentRange] ?? "", @"/(\d+)");
                    if (response.StatusCode != HttpStatusCode.PartialContent || !range.Success)
                    {
                        // The server ignores Range: this answer is the whole file.
                        total = response.ContentLength;
                        Copy(response, file, total);
                    }
                    else
                    {
                        total = long.Parse(range.Groups[1].Value);
                        file.SetLength(total);
                    }
                }
                if (received < total)
                {
                    long count = Math.Max(1, Math.Min(options.ChunkCount, total));
                    var chunks = Enumerable.Range(0, (int)count).Select(i => Tuple.Create(total * i / count, total * (i + 1) / count - 1)).ToArray();
                    if (options.ParallelDownload)
                        Task.WaitAll(chunks.Select(c => Task.Factory.StartNew(() => Chunk(url, fileName, c.Item1, c.Item2), TaskCreationOptions.LongRunning)).ToArray());
                    else
                        foreach (var c in chunks)
                            Chunk(url, fileName, c.Item1, c.Item2);
                }
                End(DownloadStatus.Completed);
            }
            catch (Exception e)
            {
                Fail(e);
            }
            requests.Clear();
            if (status != DownloadStatus.Completed && File.Exists(fileName))
                File.Delete(fileName);
            var cancelled = status == DownloadStatus.Stopped;
            DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(cancelled ? null : error, cancelled, null));
        }

        private void Chunk(string url, string fileName, long from, long to)
        {
            try
            {
                var request = Create(url);
                request.AddRange(from, to);
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var file = new FileStream(fileName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    if (response.StatusCode != HttpStatusCode.PartialContent)
                        throw new WebException($"Range {from}-{to} answered with {(int)response.StatusCode}: {url}");
                    file.Position = from;
                    Copy(response, file, to - from + 1);
                }
            }
            catch (Exception e)
            {
                // One failed range ends the others too.
                Fail(e);
                // A failed range is never tried again, unlike the Downloader package, which
                // retries up to MaxTryAgainOnFailover times before it gives up.
                throw;
            }
        }

        private void Copy(HttpWebResponse response, FileStream file, long expected)
        {
            var buffer = new byte[64 * 1024];
            long copied = 0;
            using (var stream = response.GetResponseStream())
            {
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    file.Write(buffer, 0, read);
                    copied += read;
                    var done = Interlocked.Add(ref received, read);
                    if (total > 0)
                        DownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs(done * 100f / total));
                }
            }
            if (expected >= 0 && copied != expected)
                throw new IOException($"Received {copied} of {expected} bytes: {response.ResponseUri}");
        }

        private HttpWebRequest Create(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = requestOptions.Timeout;
            request.KeepAlive = requestOptions.KeepAlive;
            request.AllowAutoRedirect = requestOptions.AllowAutoRedirect;
            request.ProtocolVersion = requestOptions.ProtocolVersion;
            request.UserAgent = requestOptions.UserAgent;
            request.ServicePoint.ConnectionLimit = Math.Max(request.ServicePoint.ConnectionLimit, options.ChunkCount);
            // Registered until the download ends, so that a stop aborts it.
            requests[request] = true;
            if (status != DownloadStatus.Running)
                request.Abort();
            return request;
        }

        private void Fail(Exception e)
        {
            if (End(DownloadStatus.Failed))
                error = e is AggregateException a ? a.InnerException : e;
        }

        // Only the first end of a running download counts; a stop or failure aborts the open requests.
        private bool End(DownloadStatus to)
        {
            lock (sync)
            {
                if (status != DownloadStatus.Running)
                    return false;
                status = to;
            }
            if (to != DownloadStatus.Completed)
                foreach (var request in requests.Keys)
                    request.Abort();
            return true;
        }
    }
}
