/*
 * Three named downloader choices with implicit values 0, 1 and 2.
 */
using UnityEngine;

namespace CalviTor.Patch.Launcher.Scripts
{
    public enum ContentDownloader
    {
        ChunkedDownloader,
        SmartDownloader,
        BestHttpDownloader
    }
}
