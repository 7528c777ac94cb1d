/*
 * Seven download states; None is 0, so an unset status reads None.
 */
namespace Downloader
{
    public enum DownloadStatus
    {
        None,
        Created,
        Running,

        Stopped,
        Paused,
        Completed,
        Failed
    }
}
