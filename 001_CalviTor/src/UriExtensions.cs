using System;

public static class UriExtensions
{
    /// <summary>
    /// Joins a root URL and a file name with one slash, whether or not the root ends in one.
    /// </summary>
    public static Uri Append(this Uri uri, string path)
    {
        return new Uri(uri.AbsoluteUri.TrimEnd('/') + "/" + path.TrimStart('/'));
    }
}
