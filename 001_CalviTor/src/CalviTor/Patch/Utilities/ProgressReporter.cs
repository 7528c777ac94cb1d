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
        private long _build;

        /// <summary>
        /// 0..1 of the bytes counted (see Counts).
        /// </summary>
        public float Progress
        {
            get
            {
                Counts(out var done, out var total);
                return total > 0 ? Math.Min(1f, Math.Max(0f, (float) done / total)) : 0f;
            }
        }

        public void ReportState(LauncherStates state)
        {
            LauncherManager.Instance.Dispatcher.Invoke(() => LauncherManager.Instance.ReportState(state));
        }

        /// <param name="buildBytes">All files of the build's chosen languages, valid ones included.</param>
        public void BeginDownload(long totalBytes, long buildBytes)
        {
            Interlocked.Exchange(ref _downloaded, 0);
            Interlocked.Exchange(ref _total, totalBytes);
            Interlocked.Exchange(ref _build, buildBytes);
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
            Counts(out var done, out var total);
            button.SetDownloadingProgress(progress, "(" +
                LauncherUtilities.GetFileSizeStringWithSuffix(done, 2) + "/" +
                LauncherUtilities.GetFileSizeStringWithSuffix(total, 2) + ")");
            button.SetRemainTime(_eta.ETAIsAvailable
                ? FormatTime(_eta.ETR)
                : I2.Loc.ScriptLocalization.Updater.textCalculatingRemainingTime);
        }

        /// <summary>
        /// This download's bytes (Flexible), or with UseTotalProgress (secret mode) the whole
        /// build's, where the files that were already valid count as done.
        /// </summary>
        private void Counts(out long done, out long total)
        {
            done = Interlocked.Read(ref _downloaded);
            total = Interlocked.Read(ref _total);
            var manager = LauncherManager.Instance;
            if (manager != null && manager.RefreshProgressMode == LauncherProgressDisplayMode.UseTotalProgress)
            {
                var build = Interlocked.Read(ref _build);
                done += build - total;
                total = build;
            }
        }

        private static string FormatTime(TimeSpan time)
        {
            return time.TotalHours >= 1
                ? $"{(int) time.TotalHours}h {time.Minutes}m"
                : $"{time.Minutes}m {time.Seconds}s";
        }
    }
}
