using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CalviTor.Patch.Core.Client.Advanced.IO.BestHttp;
using CalviTor.Patch.Core.Client.Base;
using CalviTor.Patch.Core.Client.IO;
using CalviTor.Patch.Core.IO;
using CalviTor.Patch.Core.Logging;
using CalviTor.Patch.Core.Serializing;
using CalviTor.Patch.Core.Versioning;
using CalviTor.Patch.Utilities;

namespace CalviTor.Patch.Core.Client
{
    /// <summary>
    /// Everything one update run shares. The remote layout under REMOTE_URL is
    /// index.json ({"latest": "1.0.1"}), &lt;version&gt;/build.json (a BuildDefinition) and
    /// &lt;version&gt;/files/&lt;relativePath&gt;.
    /// </summary>
    public class UpdatingContext
    {
        public LauncherSettings Settings { get; }
        public ProgressReporter ProgressReporter { get; }
        public IFileSystem FileSystem { get; } = new FileSystem();
        public ILogger Logger { get; set; }
        public ISerializer Serializer { get; set; }
        public FileDownloader Downloader { get; set; }
        public UpdateRunner Runner { get; } = new UpdateRunner();

        public string REMOTE_URL { get; set; }
        public string BACKUP_REMOTE_URL { get; set; }

        /// <summary>
        /// Percentage (0..100) of file requests that go to BACKUP_REMOTE_URL.
        /// </summary>
        public int BACKUP_PATCH_URL_USE_RATE { get; set; }

        /// <summary>
        /// The latest version and its definition, once LoadBuildDefinition has read them.
        /// </summary>
        public IVersion CurrentVersion { get; private set; }
        public BuildDefinition CurrentBuildDefinition { get; private set; }

        /// <summary>
        /// Hash every local file, not only those whose size, time or attributes differ.
        /// </summary>
        public bool ValidateAllFiles { get; set; }

        /// <summary>
        /// Check size and hash of every downloaded file before it counts as installed.
        /// </summary>
        public bool ValidateDownloads { get; set; }

        /// <summary>
        /// An update of an installed game waits for the user instead of starting; the Repairer then
        /// sets UpdateDeferred and stops before downloading.
        /// </summary>
        public bool ConfirmUpdates { get; set; }
        public bool UpdateDeferred { get; set; }

        /// <summary>
        /// Replaced files that the running launcher uses; any makes the context dirty.
        /// </summary>
        public List<string> DirtyFiles { get; set; } = new List<string>();

        private volatile bool _cancelled;
        public bool Cancelled
        {
            get => _cancelled;
            set => _cancelled = value;
        }

        private string _buildUrl;

        public UpdatingContext(LauncherSettings config, ProgressReporter progressReporter)
        {
            Settings = config;
            ProgressReporter = progressReporter;
        }

        /// <summary>
        /// Applies &lt;AppDataPath&gt;/&lt;T&gt;.json to the settings when that file exists.
        /// </summary>
        public void OverrideSettings<T>(Action<LauncherSettings, T> apply)
        {
            var path = Path.Combine(Settings.AppDataPath ?? string.Empty, typeof(T).Name + ".json");
            if (File.Exists(path))
            {
                apply(Settings, Serializer.Deserialize<T>(File.ReadAllText(path)));
            }
        }

        public void RegisterUpdateStep(IUpdater step)
        {
            Runner.Add(step);
        }

        public bool IsDirty(out List<string> files, out List<object> userData)
        {
            files = DirtyFiles;
            userData = new List<object>();
            if (Settings.PatcherUpdaterSafeMode != null)
            {
                userData.Add(Settings.PatcherUpdaterSafeMode);
            }
            return files.Count > 0;
        }

        public void ThrowIfCancelled()
        {
            if (Cancelled)
            {
                throw new OperationCanceledException("Update aborted by the user.");
            }
        }

        /// <summary>
        /// Reads the index and the latest build's definition. Blocks, so it runs on a worker.
        /// </summary>
        public BuildDefinition LoadBuildDefinition()
        {
            var root = REMOTE_URL.TrimEnd('/');
            var index = Serializer.Deserialize<BuildIndex>(Downloader.DownloadString(new DownloadEntry(root + "/index.json")));
            var buildUrl = root + "/" + index.Latest;
            var definition = Serializer.Deserialize<BuildDefinition>(Downloader.DownloadString(new DownloadEntry(buildUrl + "/build.json")));
            _buildUrl = buildUrl;
            CurrentVersion = new VersionFactory().Parse(index.Latest);
            CurrentBuildDefinition = definition;
            return definition;
        }

        public string GetFileUrl(FileDefinition file)
        {
            return _buildUrl + "/files/" + file.RelativePath;
        }

        /// <summary>
        /// Works out the size of a first install without blocking the main thread. It ends, on the
        /// main thread, in OnFirstTimeInstallSizeConfirmed or OnFirstTimeInstallSizeConfirmFailed and
        /// leaves CurrentBuildDefinition set for later language changes.
        /// </summary>
        public void InitializeForIndexOnly()
        {
            var manager = LauncherManager.Instance;
            if (string.IsNullOrEmpty(REMOTE_URL))
            {
                var info = manager.CurrentInfoServerSettings;
                REMOTE_URL = info.hot_patch_url;
                BACKUP_REMOTE_URL = info.backup_patch_url;
                BACKUP_PATCH_URL_USE_RATE = info.backup_patch_url_use_rate;
            }
            if (Downloader == null)
            {
                Downloader = new BestHttpDownloader(this);
            }

            var gameLanguage = manager.CurrentPreferences.gameLanguage;
            var audioLanguage = manager.CurrentPreferences.audioLanguage;
            manager.ReportState(LauncherStates.FetchingFullInstallSize);
            Task.Run(() =>
            {
                try
                {
                    LoadBuildDefinition().UpdateCustomizedEntrySubset(new[] { gameLanguage }, new[] { audioLanguage }, false);
                    var size = Runner.GetProgressAmount();
                    manager.Dispatcher.Invoke(() =>
                    {
                        manager.ReportState(LauncherStates.WaitingToStartInstall);
                        manager.OnFirstTimeInstallSizeConfirmed(size);
                    });
                }
                catch (Exception e)
                {
                    Logger?.Error(e, "Unable to read the build definition.");
                    var message = Unwrap(e).Message;
                    manager.Dispatcher.Invoke(() =>
                    {
                        manager.ReportState(LauncherStates.WaitingToStartInstall);
                        manager.OnFirstTimeInstallSizeConfirmFailed(message);
                    });
                }
            });
        }

        /// <summary>
        /// The first inner exception of an AggregateException (blocking downloads wrap theirs), else
        /// the exception itself.
        /// </summary>
        internal static Exception Unwrap(Exception e)
        {
            return e is AggregateException aggregate ? aggregate.Flatten().InnerExceptions[0] : e;
        }

        private class BuildIndex
        {
            public string Latest { get; set; }
        }
    }
}
