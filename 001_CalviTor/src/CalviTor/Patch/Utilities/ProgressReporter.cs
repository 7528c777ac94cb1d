using System;
using System.Threading;
using Progression.Extras;

namespace CalviTor.Patch.Utilities
{
    /// <summary>
    /// Carries an update's state and download progress from the worker to the launcher UI. The
    /// counters may be fed from any thread; ShowProgress runs on the main thread.
    /// </summary>
    public class ProgressReporter
    {
        private readonly IETACalculator _eta = new ETACalculator();
        private long _downloaded;
        private long _total;

        /// <summary>
        /// 0..1 of the bytes of the current download.
        /// </summary>
        public float Progress
        {
            get
            {
                var total = Interlocked.Read(ref _total);
                return total > 0 ? Math.Min(1f, Math.Max(0f, (float) Interlocked.Read(ref _downloaded) / total)) : 0f;
            }
        }

        public void ReportState(LauncherStates state)
        {
            LauncherManager.Instance.Dispatcher.Invoke(() => LauncherManager.Instance.ReportState(state));
        }

        public void BeginDownload(long totalBytes)
        {
            Interlocked.Exchange(ref _downloaded, 0);
            Interlocked.Exchange(ref _total, totalBytes);
            LauncherManager.Instance.Dispatcher.Invoke(_eta.Reset);
        }

        /// <summary>
        /// Negative amounts take back bytes of a failed file.
        /// </summary>
        public void AddDownloaded(long bytes)
        {
            Interlocked.Add(ref _downloaded, bytes);
        }

        /// <summary>
        /// Shows "(done/total)", the share done and the remaining time on the main button.
        /// </summary>
        public void ShowProgress(MainButtonController button)
        {
            var progress = Progress;
            _eta.Update(progress);
            button.SetDownloadingProgress(progress, "(" +
                LauncherUtilities.GetFileSizeStringWithSuffix(Interlocked.Read(ref _downloaded), 2) + "/" +
                LauncherUtilities.GetFileSizeStringWithSuffix(Interlocked.Read(ref _total), 2) + ")");
            button.SetRemainTime(_eta.ETAIsAvailable
                ? FormatTime(_eta.ETR)
                : I2.Loc.ScriptLocalization.Updater.textCalculatingRemainingTime);
        }

        private static string FormatTime(TimeSpan time)
        {
            return time.TotalHours >= 1
                ? $"{(int) time.TotalHours}h {time.Minutes}m"
                : $"{time.Minutes}m {time.Seconds}s";
        }
    }
}
