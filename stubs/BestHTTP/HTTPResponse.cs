// Replaces the BestHTTP asset's HTTPResponse and HTTPRange (namespace BestHTTP): status, reason
// phrase, the body when it was not streamed, and the Content-Range the server answered with.
using System.Net;
using System.Text.RegularExpressions;

namespace BestHTTP
{
    public class HTTPResponse
    {
        private readonly string contentRange;

        internal HTTPResponse(HttpWebResponse response)
        {
            StatusCode = (int)response.StatusCode;
            Message = response.StatusDescription;
            contentRange = response.Headers[HttpResponseHeader.ContentRange];
        }

        public int StatusCode { get; }
        public string Message { get; }
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
        public byte[] Data { get; internal set; }

        // "bytes first-last/total"; null when the server sent no such header.
        public HTTPRange GetRange()
        {
            var match = Regex.Match(contentRange ?? "", @"bytes\s+(\d+)-(\d+)");
            if (!match.Success)
                return null;
            return new HTTPRange { FirstBytePos = long.Parse(match.Groups[1].Value), LastBytePos = long.Parse(match.Groups[2].Value) };
        }
    }

    public class HTTPRange
    {
        public long FirstBytePos { get; set; }
        public long LastBytePos { get; set; }
    }
}
