// Stand-in for the launcher's info, update and patch servers: serves the files of a folder over
// HTTP on 127.0.0.1 (GET and HEAD, Range "bytes=a-" and "bytes=a-b"). A path without an extension
// is also served from "<path>.json", so "GET /info/<tag>" can answer data/info/<tag>.json.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace StandInServer
{
    public class StaticFileServer : IDisposable
    {
        private HttpListener listener;
        private string root;

        // Requests as they are answered ("GET /path 206"), when set.
        public TextWriter Log { get; set; }

        // Starts serving root; port 0 picks a free port. Returns the base URL, e.g. "http://127.0.0.1:5000".
        public string Start(string root, int port = 0)
        {
            this.root = Path.GetFullPath(root);
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var baseUrl = "http://127.0.0.1:" + port;
            listener = new HttpListener();
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "StaticFileServer" }.Start();
            return baseUrl;
        }

        public void Stop()
        {
            listener?.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // A thread of its own: a blocked write must not starve the thread pool, which
                // HttpWebRequest on Mono needs to complete its own calls.
                new Thread(() => Serve(context)) { IsBackground = true }.Start();
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var path = Path.Combine(root, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/'));
                if (!File.Exists(path) && Path.GetExtension(path) == "")
                    path += ".json";
                if (request.HttpMethod != "GET" && request.HttpMethod != "HEAD")
                {
                    response.StatusCode = 405;
                }
                else if (!File.Exists(path))
                {
                    response.StatusCode = 404;
                }
                else
                {
                    using (var file = File.OpenRead(path))
                        Send(request, response, file);
                }
                Log?.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} {response.StatusCode}");
            }
            catch (Exception e)
            {
                // Mostly a client that went away mid-body.
                Log?.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} failed: {e.Message}");
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private static void Send(HttpListenerRequest request, HttpListenerResponse response, FileStream file)
        {
            long length = file.Length, first = 0, last = length - 1;
            response.AddHeader("Accept-Ranges", "bytes");
            var range = Regex.Match(request.Headers["Range"] ?? "", @"^bytes=(\d+)-(\d*)$");
            if (range.Success)
            {
                first = long.Parse(range.Groups[1].Value);
                if (range.Groups[2].Value != "")
                    last = Math.Min(last, long.Parse(range.Groups[2].Value));
                if (first >= length || first > last)
                {
                    response.StatusCode = 416;
                    response.AddHeader("Content-Range", $"bytes */{length}");
                    response.ContentLength64 = 0;
                    return;
                }
                response.StatusCode = 206;
                response.AddHeader("Content-Range", $"bytes {first}-{last}/{length}");
            }
            response.ContentLength64 = last - first + 1;
            if (request.HttpMethod == "HEAD")
                return;
            file.Position = first;
            var buffer = new byte[64 * 1024];
            for (long left = last - first + 1; left > 0;)
            {
                int read = file.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                response.OutputStream.Write(buffer, 0, read);
                left -= read;
            }
        }
    }
}
