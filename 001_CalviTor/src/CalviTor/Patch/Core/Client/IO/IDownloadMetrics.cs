/*
 * Declares a read-only count of running threads for implementers to report.
 */
namespace CalviTor.Patch.Core.Client.IO
{
    public interface IDownloadMetrics
    {
        int RunningThreads { get; }
    }
}
