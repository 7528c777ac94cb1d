// Replaces the BestHTTP asset's HTTPManager (namespace BestHTTP): runs sent requests, at most
// MaxConnectionPerServer at a time per host (the rest wait, their timeouts not yet running), and
// AbortAll. Without a SynchronizationContext at Send, callbacks go to one shared callback thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BestHTTP
{
    public static class HTTPManager
    {
        public static int MaxConnectionPerServer { get; set; } = 6;

        public static class HTTP2Settings
        {
            // Accepted only: requests go over HTTP/1.1.
            public static int MaxConcurrentStreams { get; set; } = 128;
        }

        private static readonly object sync = new object();
        private static readonly List<HTTPRequest> waiting = new List<HTTPRequest>();
        private static readonly List<HTTPRequest> running = new List<HTTPRequest>();

        // Nothing to prepare: each request sets its connection limit when it starts.
        public static void Setup()
        {
        }

        public static void AbortAll()
        {
            HTTPRequest[] all;
            lock (sync)
                all = waiting.Concat(running).ToArray();
            foreach (var request in all)
                request.Abort();
        }

        internal static void Enqueue(HTTPRequest request)
        {
            lock (sync)
                waiting.Add(request);
            StartWaiting();
        }

        internal static void Done(HTTPRequest request)
        {
            lock (sync)
                running.Remove(request);
            StartWaiting();
        }

        private static void StartWaiting()
        {
            lock (sync)
            {
                foreach (var request in waiting.ToArray())
                {
                    if (running.Count(r => r.Uri.Authority == request.Uri.Authority) >= MaxConnectionPerServer)
                        continue;
                    waiting.Remove(request);
                    running.Add(request);
                    new Thread(request.Run) { IsBackground = true, Name = "HTTPRequest" }.Start();
                }
            }
        }
    }

    // Runs posted callbacks one after another on one background thread.
    internal class CallbackThread : SynchronizationContext
    {
        public static readonly CallbackThread Context = new CallbackThread();
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        private CallbackThread()
        {
            new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var action in queue.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true, Name = "BestHTTP callbacks" }.Start();
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Add(() => d(state));
        }
    }
}
