/*
 * Counts downloaded bytes from any thread and turns them into a rate only when Tick is called.
 * Each Tick divides the bytes added since the previous Tick by the seconds elapsed.
 */
using System.Diagnostics;
using System.Threading;

namespace CalviTor.Patch.Core.Client.IO
{
    public class DownloadSpeedMeter : IDownloadSpeedMeter
    {
        private readonly Stopwatch _sinceTick = Stopwatch.StartNew();
        private long _bytes;

        public double DownloadSpeed { get; private set; }

        public string FormattedDownloadSpeed =>
            DownloadSpeed >= 1024 * 1024
                ? $"{DownloadSpeed / (1024 * 1024):0.0}MB/s"
                : $"{DownloadSpeed / 1024:0.0}KB/s";

        public void UpdateDownloadSpeed(long bytes)
        {
            Interlocked.Add(ref _bytes, bytes);
        }

        public void Tick()
        {
            var seconds = _sinceTick.Elapsed.TotalSeconds;
            _sinceTick.Restart();
            var bytes = Interlocked.Exchange(ref _bytes, 0);
            // Example: 3,145,728 bytes over 2 s gives 1,572,864 B/s, shown as "1.5MB/s".
            DownloadSpeed = seconds > 0 ? bytes / seconds : 0;
        }

        public void Reset()
        {
            Interlocked.Exchange(ref _bytes, 0);
            DownloadSpeed = 0;
            _sinceTick.Restart();
        }
    }
}
