// Replaces the BestHTTP asset's HTTPRequest (namespace BestHTTP): a GET over HttpWebRequest on a
// worker thread. Every callback (start, progress, streamed fragments, the final Callback) is posted,
// in order, to the SynchronizationContext that was current at Send (the engine's main thread), or to
// one shared callback thread when there is none. ConnectTimeout runs until the response headers arrive,
// Timeout until the whole body is read.
using System;
using System.IO;
using System.Net;
using System.Threading;
using BestHTTP.PlatformSupport.Memory;

namespace BestHTTP
{
    public enum HTTPMethods
    {
        /// <summary>
        /// Only Get exists here; BestHTTP's enum also has Post, Put, Head and other methods.
        /// </summary>
        Get
    }

    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPRequest
    {
        public Uri Uri { get; }
        public bool IsKeepAlive { get; set; }
        public bool DisableCache { get; set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public Action<HTTPRequest> OnRequestStart { get; set; }
        public Action<HTTPRequest, long, long> OnDownloadProgress { get; set; }
        public Func<HTTPRequest, HTTPResponse, byte[], int, bool> OnStreamingData { get; set; }
        public int StreamFragmentSize { get; set; } = 4 * 1024;
        public bool StreamChunksImmediately { get; set; }
        public int MaxFragmentQueueLength { get; set; } = 10;
        /// <summary>
        /// Nothing reads MaxRetries, and Retries stays 0. The stub makes one attempt where BestHTTP
        /// may retry a failed request.
        /// </summary>
        public int MaxRetries { get; set; }
        public int Retries { get; }
        public bool Priority { get; set; }
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public HTTPRequestStates State => (HTTPRequestStates)Volatile.Read(ref state);
        public Exception Exception { get; private set; }

        private long rangeStart = -1;
        private SynchronizationContext context;
        private HttpWebRequest webRequest;
        private HttpWebResponse webResponse;
        private HTTPResponse response;
        private SemaphoreSlim fragmentSlots;
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private Timer timeoutTimer;
        private Timer connectTimer;
        private int finished;
        private int state;

        /// <summary>
        /// methodType is ignored, and Run always sends GET. DisableCache is stored but never read,
        /// while BestHTTP uses it to skip its cache.
        /// </summary>
        public HTTPRequest(Uri uri, HTTPMethods methodType, bool isKeepAlive, bool disableCache, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            IsKeepAlive = isKeepAlive;
            DisableCache = disableCache;
            Callback = callback;
        }

        public void SetRangeHeader(long firstBytePos)
        {
            rangeStart = firstBytePos;
        }

        public HTTPRequest Send()
        {
            context = SynchronizationContext.Current ?? CallbackThread.Context;
            state = (int)HTTPRequestStates.Queued;
            HTTPManager.Enqueue(this);
            return this;
        }

        public void Abort()
        {
            Finish(HTTPRequestStates.Aborted, null);
        }

        public void Dispose()
        {
            webResponse?.Close();
        }

        // Runs on its own thread once HTTPManager gives the request a connection slot.
        internal void Run()
        {
            try
            {
                if (Volatile.Read(ref finished) != 0)
                    return;
                Interlocked.CompareExchange(ref state, (int)HTTPRequestStates.Processing, (int)HTTPRequestStates.Queued);
                Post(() => OnRequestStart?.Invoke(this));
                webRequest = (HttpWebRequest)WebRequest.Create(Uri);
                webRequest.Method = "GET";
                webRequest.KeepAlive = IsKeepAlive;
                webRequest.Timeout = System.Threading.Timeout.Infinite;
                webRequest.ReadWriteTimeout = System.Threading.Timeout.Infinite;
                webRequest.ServicePoint.ConnectionLimit = Math.Max(webRequest.ServicePoint.ConnectionLimit, HTTPManager.MaxConnectionPerServer);
                if (rangeStart >= 0)
                    webRequest.AddRange(rangeStart);
                timeoutTimer = new Timer(_ => Finish(HTTPRequestStates.TimedOut, null), null, Timeout, System.Threading.Timeout.InfiniteTimeSpan);
                connectTimer = new Timer(_ => Finish(HTTPRequestStates.ConnectionTimedOut, null), null, ConnectTimeout, System.Threading.Timeout.InfiniteTimeSpan);
                if (Volatile.Read(ref finished) != 0)
                    return;
                try
                {
                    webResponse = (HttpWebResponse)webRequest.GetResponse();
                }
                catch (WebException e) when (e.Response is HttpWebResponse errorResponse)
                {
                    webResponse = errorResponse;
                }
                connectTimer.Dispose();
                using (webResponse)
                {
                    ReadBody();
                }
                Finish(HTTPRequestStates.Finished, null);
            }
            catch (Exception e)
            {
                Finish(HTTPRequestStates.Error, e);
            }
            finally
            {
                HTTPManager.Done(this);
            }
        }

        private void ReadBody()
        {
            response = new HTTPResponse(webResponse);
            // Only a successful body is streamed; an error page goes to Data.
            bool streamed = OnStreamingData != null && response.IsSuccess;
            var body = streamed ? null : new MemoryStream();
            var buffer = streamed ? BufferPool.Get(StreamFragmentSize) : new byte[64 * 1024];
            fragmentSlots = new SemaphoreSlim(Math.Max(1, MaxFragmentQueueLength));
            long length = webResponse.ContentLength;
            long downloaded = 0;
            int filled = 0;
            using (var stream = webResponse.GetResponseStream())
            {
                while (true)
                {
                    int read = stream.Read(buffer, filled, buffer.Length - filled);
                    if (read > 0)
                    {
                        downloaded += read;
                        long progress = downloaded;
                        Post(() => OnDownloadProgress?.Invoke(this, progress, length));
                    }
                    if (!streamed)
                    {
                        body.Write(buffer, 0, read);
                    }
                    else
                    {
                        filled += read;
                        if (filled == buffer.Length || (filled > 0 && (read == 0 || StreamChunksImmediately)))
                        {
                            Deliver(buffer, filled);
                            buffer = BufferPool.Get(StreamFragmentSize);
                            filled = 0;
                        }
                    }
                    if (read == 0)
                        break;
                }
            }
            if (!streamed)
                response.Data = body.ToArray();
        }

        // Hands one fragment to OnStreamingData, keeping at most MaxFragmentQueueLength undelivered.
        private void Deliver(byte[] fragment, int length)
        {
            fragmentSlots.Wait(stop.Token);
            Post(() =>
            {
                try
                {
                    var handler = OnStreamingData;
                    if (stop.IsCancellationRequested || handler == null || handler(this, response, fragment, length))
                        BufferPool.Release(fragment);
                }
                finally
                {
                    fragmentSlots.Release();
                }
            });
        }

        // The first call decides the final State and posts the Callback; a stop also breaks the transfer.
        private void Finish(HTTPRequestStates state, Exception exception)
        {
            if (Interlocked.Exchange(ref finished, 1) != 0)
                return;
            if (context == null)
                context = SynchronizationContext.Current ?? CallbackThread.Context;
            Exception = exception;
            Volatile.Write(ref this.state, (int)state);
            timeoutTimer?.Dispose();
            connectTimer?.Dispose();
            if (state != HTTPRequestStates.Finished)
            {
                stop.Cancel();
                webRequest?.Abort();
            }
            Post(() => Callback?.Invoke(this, response));
        }

        private void Post(Action action)
        {
            context.Post(_ =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.WriteLine("[Error] BestHTTP callback: " + e);
                }
            }, null);
        }
    }
}
