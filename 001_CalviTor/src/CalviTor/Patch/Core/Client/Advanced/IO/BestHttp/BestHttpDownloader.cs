/*
 * Downloads patch entries and small text files over HTTP using BestHTTP. Download creates one
 * BestHttpRequest per entry, starts each through the launcher dispatcher, then blocks until every
 * request task ends, logging and rethrowing any failure. currentRequests holds that batch only
 * while the wait runs, so Cancel can abort it. DownloadString goes through DownloadBytes, which
 * runs HttpGet on the dispatcher and blocks on a TaskCompletionSource that HttpGet's response
 * callback completes, retrying on failure. init sets BestHTTP's connection limits and then calls
 * HTTPManager.Setup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using BestHTTP;
using CalviTor.Patch.Core.Client.Advanced.IO.Chunked;
using CalviTor.Patch.Core.Client.IO;
using UnityEngine;

namespace CalviTor.Patch.Core.Client.Advanced.IO.BestHttp
{
    public class BestHttpDownloader : FileDownloader
    {
        private readonly Stopwatch     _stopwatch;
        private readonly UpdatingContext _context;
        /// <summary>
        /// Set by Download once all requests are started and reset to null in its finally block, so
        /// Cancel only sees a batch that is still being waited on.
        /// </summary>
        private BestHttpRequest[] currentRequests;

        public override event EventHandler DownloadComplete;
    
        public BestHttpDownloader(UpdatingContext context) : base(context.FileSystem)
        {
            _stopwatch    = new Stopwatch();
            _context      = context;
            
            // Cancel runs when the Unity application quits, so in-flight downloads are aborted.
            Application.quitting += Cancel;

        }

        public static void init()
        {
            HTTPManager.MaxConnectionPerServer = 20;
            HTTPManager.HTTP2Settings.MaxConcurrentStreams = 50;
            HTTPManager.Setup();
        }

        public override void Download(List<DownloadEntry> entries, Action<DownloadEntry> onEntryStarted, Action<long> onChunkDownloaded, Action<DownloadEntry> onEntryCompleted)
        {
            _stopwatch.Restart();
            var downloadTasks = new Task[entries.Count];
            BestHttpRequest[] requests = new BestHttpRequest[entries.Count];
            for (var i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                var uri = new Uri(DownloaderHelper.UrlEncode(entry.RemoteUrl));
                // Declared inside the loop so each entry's closure gets its own flag, and
                // onEntryStarted fires once per entry however often the request calls back.
                bool isStart = false;
                BestHttpRequest bestHttpRequest = new BestHttpRequest(uri, entry, _context , entry.DestinationFile, 
                    entry.Definition.Size, entry.Definition.Hash, DownloadSpeedMeter, () => {
                        if (!isStart) {
                            isStart = true;
                            onEntryStarted?.Invoke(entry);
                        }
                    }, onChunkDownloaded, () => {
                        onEntryCompleted?.Invoke(entry);
                    });
                requests[i] = bestHttpRequest;
                downloadTasks[i] = bestHttpRequest.Task;
                // The request's Task is already stored in downloadTasks, so the wait below covers
                // it whenever the dispatcher runs Start.
                LauncherManager.Instance.Dispatcher.Invoke(bestHttpRequest.Start);
            }

            currentRequests = requests;
            try
            {
                // Blocks the calling thread until every entry task ends; with zero entries the
                // array is empty and this returns at once.
                Task.WaitAll(downloadTasks);
            }
            catch (AggregateException aggregateException)
            {
                foreach (var exception in aggregateException.InnerExceptions)
                {
                    _context.Logger.Error(exception, "The downloader generated multiple exceptions while waiting for pending tasks to complete.");
                }

                // Rethrowing skips the timing log, DownloadComplete and the speed meter reset
                // below.
                throw;
            }
            catch (Exception e)
            {
                _context.Logger.Error(e, "The downloader generated an exception while waiting for pending tasks to complete.");
                throw;
            }
            finally
            {
                currentRequests = null;
            }


            _stopwatch.Stop();
            _context.Logger.Info($"Downloaded {entries.Count} files in [{_stopwatch.Elapsed.TotalSeconds}s].");
        
            // Raised only after every entry task has finished without an exception.
            DownloadComplete?.Invoke(this, null);
            
            DownloadSpeedMeter.Reset();
        }

        public static string DownloadString(string url)
        {
            url = DownloaderHelper.UrlEncode(url);
            var bytes = DownloadBytes(new Uri(url), 3);
            var text = System.Text.Encoding.UTF8.GetString(bytes);
            return text;
        }

        public override string DownloadString(DownloadEntry entry)
        {
            var bytes = DownloadBytes(new Uri(DownloaderHelper.UrlEncode(entry.RemoteUrl)), 3);
            var text = System.Text.Encoding.UTF8.GetString(bytes);
            return text;
        }

        private static void HttpGet(Uri uri, int retryCount, TaskCompletionSource<byte[]> task)
        {
            // The callback decides the outcome. A successful finished response completes the
            // source with the body. Otherwise, if the device reports no internet it fails at once;
            // if retries remain it sends a fresh request with one fewer; and after that it fails
            // the source.
            var client = new HTTPRequest(uri, HTTPMethods.Get, true, true, (req, resp) =>
            {
                if (req.State == HTTPRequestStates.Finished)
                {
                    if (req.Exception == null)
                    {
                        if (resp.IsSuccess)
                        {
                            task.TrySetResult(resp.Data);
                            return;
                        }
                        else
                        {
                            if (resp.StatusCode == 404)
                                task.TrySetException(new WebException($"404-not found: {uri}"));
                        }
                    }
                }

                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    task.TrySetException(new WebException("no internet connectivity"));
                    return;
                }

                // With retryCount 3 the URL is tried up to four times (3, 2, 1, 0), and the
                // attempt at 0 fails the source.
                if (retryCount > 0)
                {
                    HttpGet(uri, retryCount - 1, task);
                    return;
                }

                task.TrySetException(new WebException($"Failed to get url: {uri}"));

            });
            // BestHTTP's own retries are off, so the counter above is the only retry logic;
            // disabling the cache makes every attempt reach the server.
            client.MaxRetries = 0;
            client.DisableCache = true;
            client.IsKeepAlive = true;
            client.Timeout = TimeSpan.FromSeconds(5);
            client.ConnectTimeout = TimeSpan.FromSeconds(3);
            client.Send();
        }

        // this is synchronous wrappers for HttpGet
        private static byte[] DownloadBytes(Uri uri, int retryCount)
        {
            // HttpGet's response callback completes this source, and Wait blocks until it does.
            var tcs = new TaskCompletionSource<byte[]>();

            LauncherManager.Instance.Dispatcher.Invoke(() => HttpGet(uri, retryCount, tcs));

            var task = tcs.Task;
            task.Wait();
            if (task.IsCompletedSuccessfully)
            {
                return task.Result;
            }
            if (task.IsFaulted)
            {
                throw task.Exception;
            }

            throw new WebException($"http get failed: {uri}");
        }
        

        public override void Cancel()
        {
            UnityEngine.Debug.Log("BestHttp Download canceled");
            // Copied to a local so that Download's finally setting the field to null cannot land
            // between the null check and the loop.
            var requests = currentRequests;
            if (requests != null)
            {
                foreach (var bestHttpRequest in requests)
                {
                    bestHttpRequest.Abort();
                }
            }
            // Also aborts requests outside the batch, such as those started by DownloadString.
            HTTPManager.AbortAll();
        }
        

    }
}
