/*
 * Downloads a batch of files by ranges in parallel. ChunkStorage cuts the entries into ChunkSize
 * ranges, and up to TasksAmount long-running workers share it: each worker takes a range, fetches
 * it with an HTTP Range request and writes it at its offset in the entry's file. All workers share
 * one cancellation source, which Cancel or any worker that runs out of retries triggers. They also
 * share one set of callbacks, so those callbacks run on worker threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CalviTor.Patch.Core.Client.IO;

namespace CalviTor.Patch.Core.Client.Advanced.IO.Chunked
{
    /// <summary>
    /// Splits the files into ranges of ChunkSize and fetches them with TasksAmount parallel
    /// workers, each writing its ranges straight into the destination files. A failed range is
    /// retried MaxDownloadRetries times; a range that still fails stops every worker.
    /// </summary>
    public class ChunkedDownloader : FileDownloader
    {
        private readonly ChunkedDownloaderSettings _settings = new ChunkedDownloaderSettings();
        /// <summary>
        /// Volatile because Cancel comes from a thread other than the one blocked in Download.
        /// Download clears the flag on entry, so a Cancel made before Download starts is forgotten.
        /// </summary>
        private volatile bool _cancelled;
        private CancellationTokenSource _stop;

        public ChunkedDownloader(UpdatingContext context) : base(context.FileSystem)
        {
            // The default of 2 connections per server would serialize the workers.
            ServicePointManager.DefaultConnectionLimit = Math.Max(ServicePointManager.DefaultConnectionLimit, _settings.TasksAmount);
        }

        public override void Download(List<DownloadEntry> entries, Action<DownloadEntry> onEntryStarted, Action<long> onChunkDownloaded, Action<DownloadEntry> onEntryCompleted)
        {
            _cancelled = false;
            // Workers watch this local source, so a later Download that replaces _stop leaves
            // their source untouched.
            var stop = _stop = new CancellationTokenSource();
            var shared = new DownloaderSharedContext
            {
                ChunkStorage = new ChunkStorage(entries, _settings.ChunkSize),
                Callbacks = new DownloaderCallbacks(onEntryStarted, onEntryCompleted, onChunkDownloaded)
            };
            // No more workers than chunks. With no chunks, none start, and completion is still
            // reported. Each worker has its own 64 KiB buffer.
            var workers = Enumerable.Range(0, Math.Min(_settings.TasksAmount, shared.ChunkStorage.Count))
                .Select(_ => Task.Factory.StartNew(() => Work(new DownloaderContext(shared, new byte[64 * 1024]), stop),
                    TaskCreationOptions.LongRunning))
                .ToArray();
            // Only a failed worker throws; the others stop quietly.
            Task.WaitAll(workers);
            // Reached only if no worker failed. A failed worker makes WaitAll throw an
            // AggregateException first, even when Cancel was also called.
            if (_cancelled)
            {
                throw new OperationCanceledException("Download aborted.");
            }
            OnDownloadComplete();
            DownloadSpeedMeter.Reset();
        }

        private void Work(DownloaderContext context, CancellationTokenSource stop)
        {
            var storage = context.SharedContext.ChunkStorage;
            var callbacks = context.SharedContext.Callbacks;
            try
            {
                while (!stop.IsCancellationRequested && storage.TryTake(out var chunk))
                {
                    // Fires for the range that starts at byte 0, before that range is tried, so it
                    // fires even if the range then fails.
                    if (chunk.OffsetStart == 0)
                    {
                        callbacks.OnEntryStarted?.Invoke(chunk.DownloadEntry);
                    }
                    // Gives MaxDownloadRetries + 1 tries; for example, 3 retries means 4 tries. On
                    // the last try, or once stop is set, the filter is false and the exception
                    // leaves the loop.
                    for (var attempt = 1; ; attempt++)
                    {
                        try
                        {
                            DownloadChunk(context, chunk, stop.Token);
                            break;
                        }
                        catch (Exception) when (!stop.IsCancellationRequested && attempt <= _settings.MaxDownloadRetries)
                        {
                            Thread.Sleep(_settings.DelayForRetry);
                        }
                    }
                    // Reports the whole range once it is written; bytes as they arrive go to
                    // DownloadSpeedMeter instead.
                    callbacks.OnChunkDownloaded?.Invoke(chunk.Size);
                    if (storage.MarkDone(chunk))
                    {
                        callbacks.OnEntryCompleted?.Invoke(chunk.DownloadEntry);
                    }
                }
            }
            catch (OperationCanceledException) when (stop.IsCancellationRequested)
            {
            }
            catch (Exception)
            {
                // Stops the other workers, which end quietly through the cancellation catch. The
                // rethrow faults this task.
                stop.Cancel();
                throw;
            }
            finally
            {
                context.Clear();
            }
        }

        private void DownloadChunk(DownloaderContext context, DownloadableChunk chunk, CancellationToken stop)
        {
            // The stream is fetched before the size check, so a zero-size range still goes through
            // GetStream.
            var output = context.GetStream(chunk, FileSystem);
            if (chunk.Size == 0)
            {
                return;
            }

            var request = WebRequest.CreateHttp(DownloaderHelper.UrlEncode(chunk.DownloadEntry.RemoteUrl));
            request.AddRange(chunk.OffsetStart, chunk.OffsetEnd);
            using (var response = (HttpWebResponse) request.GetResponse())
            using (var input = response.GetResponseStream())
            {
                // A server that ignores Range sends the file from its start, which only fits the
                // first chunk.
                if (response.StatusCode != HttpStatusCode.PartialContent && chunk.OffsetStart != 0)
                {
                    throw new WebException($"The server ignored the range request for {chunk.DownloadEntry.RemoteUrl}.");
                }
                output.Position = chunk.OffsetStart;
                var remaining = chunk.Size;
                int read;
                // No read asks for more than the range still needs. A 200 reply carrying the whole
                // file therefore fills only the first range. The int cast is safe because the
                // buffer length caps the value.
                while (remaining > 0 && (read = input.Read(context.Buffer, 0, (int) Math.Min(context.Buffer.Length, remaining))) > 0)
                {
                    // Checked after a read and before its write, so on cancel the bytes just read
                    // are dropped.
                    stop.ThrowIfCancellationRequested();
                    output.Write(context.Buffer, 0, read);
                    remaining -= read;
                    DownloadSpeedMeter.UpdateDownloadSpeed(read);
                }
                // A body that ends early throws, and the retry loop treats that like any other
                // failure.
                if (remaining > 0)
                {
                    throw new IOException($"The connection closed {remaining} bytes before the end of a chunk of {chunk.DownloadEntry.RemoteUrl}.");
                }
            }
        }

        /// <summary>
        /// Workers stop after their current read; Download then throws "Download aborted.".
        /// </summary>
        public override void Cancel()
        {
            _cancelled = true;
            _stop?.Cancel();
        }
    }
}
