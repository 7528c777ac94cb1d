using System;
using System.IO;
using System.Threading.Tasks;
using CalviTor.Patch.Core.Client;
using CalviTor.Patch.Core.Client.IO;
using CalviTor.Patch.Core.Utilities;
using CalviTor.Patch.Utilities;
using CalviTor.Patch.Utilities.Serializing;
using UnityEngine;

namespace CalviTor.Patch.Launcher.Scripts
{
    /// <summary>
    /// Runs the patch core for the launcher. Each Init builds a fresh context and runs its steps on
    /// a worker thread; UpdateCompleted, UpdateFailed and PerformedStep (and so
    /// UpdateRestartNeeded) are called on the main thread through the dispatcher.
    /// </summary>
    public abstract class LauncherBase : MonoBehaviour
    {
        public static LauncherBase Instance { get; private set; }

        public LauncherData Data = new LauncherData();

        protected UpdatingContext Context { get; private set; }
        protected INetworkChecker NetworkChecker { get; set; }

        private bool _running;

        // Set when the launcher waits for the user to start an update, so that the next Init
        // goes ahead.
        private bool _updateConfirmed;

        protected abstract string UpdateProcessName { get; }
        protected abstract void Initialize(UpdatingContext context);
        protected abstract void OverrideSettings(ILauncherSettings settings);
        protected abstract void UpdateStarted();
        protected abstract void UpdateDownloadSpeed();
        protected abstract void UpdateCompleted();
        protected abstract void UpdateFailed(Exception e);
        protected abstract void UpdateRestartNeeded(string executableName = "");
        protected abstract void StartApp();

        protected void Awake()
        {
            Instance = this;
        }

        protected void Update()
        {
            if (!_running)
            {
                return;
            }
            Context.ProgressReporter.ShowProgress(LauncherManager.Instance.mainButtonController);
            Data.CurrentProgress = Context.ProgressReporter.Progress;
            Data.UpdateTimer(Time.realtimeSinceStartup);
        }

        /// <summary>
        /// Checks and updates the game in the current root path. With validateAllFiles every local
        /// file is hashed (Verify game files). Ignored while an update runs.
        /// </summary>
        public void Init(bool validateAllFiles = false)
        {
            if (_running)
            {
                Debug.Log("[Launcher] An update is already running.");
                return;
            }

            var manager = LauncherManager.Instance;
            var info = manager.CurrentInfoServerSettings;
            Context = new UpdatingContext(NewSettings(), new ProgressReporter())
            {
                Logger = new UnityConsoleLogger(),
                Serializer = new JsonSerializer(),
                REMOTE_URL = info?.hot_patch_url,
                BACKUP_REMOTE_URL = info?.backup_patch_url,
                BACKUP_PATCH_URL_USE_RATE = info?.backup_patch_url_use_rate ?? 0,
                ValidateAllFiles = validateAllFiles || manager.alwaysValidateLocalFiles,
                ValidateDownloads = manager.alwaysValidateDownloadResult,
                ConfirmUpdates = manager.manualUpdate && !_updateConfirmed &&
                                 manager.Progression >= LauncherProgressionRecord.DownloadFinished
            };
            _updateConfirmed = false;

            try
            {
                OverrideSettings(Context.Settings);
                Initialize(Context);
            }
            catch (Exception e)
            {
                manager.ReportState(LauncherStates.Error);
                UpdateFailed(e);
                return;
            }
            BeginUpdate();
        }

        /// <summary>
        /// Runs the current context's steps again, e.g. from the retry box.
        /// </summary>
        public void BeginUpdate()
        {
            if (_running || Context == null)
            {
                return;
            }
            _running = true;
            var context = Context;
            context.Cancelled = false;
            LauncherManager.Instance.ReportState(LauncherStates.InitiatingLauncherCore);
            UpdateStarted();
            // The downloads block this thread while their requests complete on the main thread.
            Task.Factory.StartNew(() => Run(context), TaskCreationOptions.LongRunning);
        }

        private void Run(UpdatingContext context)
        {
            var dispatcher = LauncherManager.Instance.Dispatcher;
            try
            {
                context.Runner.Run();
                // Queued after the PerformedStep handlers, so a restart they started is seen here.
                dispatcher.Invoke(() =>
                {
                    EndRun();
                    if (context.UpdateDeferred)
                    {
                        _updateConfirmed = true;
                        LauncherManager.Instance.ReportState(LauncherStates.WaitingToStartUpdate);
                    }
                    else if (!context.IsDirty(out _, out _))
                    {
                        UpdateCompleted();
                    }
                });
            }
            catch (Exception e)
            {
                var error = context.Cancelled
                    ? new OperationCanceledException("Update aborted by the user.", e)
                    : UpdatingContext.Unwrap(e);
                dispatcher.Invoke(() =>
                {
                    EndRun();
                    // After a cancel the main button offers to start the update again.
                    if (context.Cancelled)
                    {
                        _updateConfirmed = true;
                        LauncherManager.Instance.ReportState(LauncherStates.WaitingToStartUpdate);
                    }
                    else
                    {
                        LauncherManager.Instance.ReportState(LauncherStates.Error);
                    }
                    UpdateFailed(error);
                });
            }
        }

        private void EndRun()
        {
            _running = false;
            Data.StopTimer();
        }

        public void CancelUpdate()
        {
            if (!_running)
            {
                return;
            }
            Context.Cancelled = true;
            Context.Downloader?.Cancel();
        }

        public void LaunchGame()
        {
            StartApp();
        }

        public string GetCurrentContextVersion()
        {
            return Context?.CurrentVersion?.ToString();
        }

        public void GenerateDebugReport(string path)
        {
            var info = $"Launcher version: {Application.version}\n" +
                       $"Game version: {GetCurrentContextVersion()}\n" +
                       $"Update running: {_running}";
            File.WriteAllText(path, Debugger.GenerateDebugReport(Context?.Settings ?? NewSettings(), info, Context?.Serializer));
        }

        /// <summary>
        /// Sets the execute bit with chmod on systems that have one; elsewhere does nothing.
        /// </summary>
        protected void EnsureExecutePrivileges(string path)
        {
            var platform = Environment.OSVersion.Platform;
            if (platform != PlatformID.Unix && platform != PlatformID.MacOSX)
            {
                return;
            }
            var start = new System.Diagnostics.ProcessStartInfo("chmod", $"+x \"{path}\"") { UseShellExecute = false };
            using (var chmod = System.Diagnostics.Process.Start(start))
            {
                chmod.WaitForExit();
            }
        }

        private static LauncherSettings NewSettings()
        {
            return new LauncherSettings
            {
                PatchDownloadAttempts = 3,
                AppDataPath = Application.persistentDataPath
            };
        }
    }
}
