using System;

namespace CalviTor.Patch.Core.Client.IO
{
    public static class DownloaderHelper
    {
        /// <summary>
        /// Escapes what a URL may not hold as is (spaces, non-ASCII names) and keeps its
        /// separators, so the result parses as an absolute Uri.
        /// </summary>
        public static string UrlEncode(string url)
        {
            return Uri.EscapeUriString(url);
        }
    }
}
