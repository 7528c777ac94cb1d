/*
 * Drives the game update and launch as a LauncherBase subclass. Initialize configures the updating
 * context: it copies two settings from an override, picks the downloader that LauncherManager
 * names, registers a Repairer step and hooks a restart check after every step. The lifecycle
 * callbacks then keep the UI in step. On completion it grants execute rights once per version and
 * reports the game ready to launch. On failure it offers a retry, and when a restart is needed it
 * starts the launcher executable and quits. StartApp waits for an Epic login on Epic builds, then
 * builds the game's argument string and starts the game process.
 */
using CalviTor.Patch.Core;
using CalviTor.Patch.Core.Client;
using CalviTor.Patch.Core.Client.Advanced.IO;
using CalviTor.Patch.Core.Client.Advanced.IO.BestHttp;
using CalviTor.Patch.Core.Client.Advanced.IO.Chunked;
using CalviTor.Patch.Core.Client.Base;
using CalviTor.Patch.Core.Client.IO;
using CalviTor.Patch.Core.IO;
using CalviTor.Patch.Launcher.Scripts.Utilities;
using SolteVo.UI;
using PlayEveryWare.EpicOnlineServices;
using System;
using System.Linq;
using System.Text;
using UnityEngine;

namespace CalviTor.Patch.Launcher.Scripts
{
    public sealed class Launcher : LauncherBase
    {
        /// <summary>
        /// Created and registered as an update step in Initialize, which is the only place it is
        /// assigned.
        /// </summary>
        private Repairer _repairer;

        /// <summary>
        /// PlayerPrefs key holding the context version for which execute privileges were last
        /// granted, so UpdateCompleted grants them only once per version.
        /// </summary>
        private const string PrefKeyLastGrantedPrivilegesVersion = "PK_LastGrantedPrivilegesVersion";

        /// <summary>
        /// The order matters here: the downloader must be assigned before DownloadComplete is
        /// subscribed and before the Repairer receives the context.
        /// </summary>
        protected override void Initialize(UpdatingContext context)
        {
            // Only DebugMode and PatcherUpdaterSafeMode are taken from the override; every other
            // setting keeps its original value.
            context.OverrideSettings<SettingsOverride>(
                (originalSettings, settingsOverride) =>
                {
                    originalSettings.DebugMode = settingsOverride.DebugMode;
                    originalSettings.PatcherUpdaterSafeMode = settingsOverride.PatcherUpdaterSafeMode;
                }
            );

            // The downloader type comes from LauncherManager's enum. Any value other than the
            // three handled ones throws and aborts initialization.
            if (LauncherManager.Instance.downloader == ContentDownloader.SmartDownloader)
                context.Downloader = new SmartDownloader(context);
            else if (LauncherManager.Instance.downloader == ContentDownloader.ChunkedDownloader)
                context.Downloader = new ChunkedDownloader(context);
            else if (LauncherManager.Instance.downloader == ContentDownloader.BestHttpDownloader)
            {
                // If the context already holds a BestHttpDownloader, that instance is kept instead
                // of being replaced by a fresh one.
                if(!(context.Downloader is BestHttpDownloader))
                    context.Downloader = new BestHttpDownloader(context);
            }
            else
                throw new Exception("Invalid downloader type");
            
            // Subscribed after selection, so the handler is attached to the downloader actually in
            // use.
            context.Downloader.DownloadComplete += Data.DownloadComplete;
            NetworkChecker                      =  new NetworkChecker();
            
            _repairer = new Repairer(context);
            context.RegisterUpdateStep(_repairer);
            
            // Restart if required.
            context.Runner.PerformedStep += (sender, updater) =>
            {
                // After each performed step, IsDirty reports the replaced files and any user data.
                // For example, files a.dll and b.dll build "a.dll, b.dll, " and the Substring
                // trims the final ", ".
                if (context.IsDirty(out var files, out var userData))
                {
                    var filesText = string.Empty;
                    foreach (var f in files)
                    {
                        filesText += f + ", ";
                    }
                    filesText = filesText.Substring(0, filesText.Length - 2);

                    context.Logger.Debug($"Context is set to dirty: updater restart required. The files {filesText} have been replaced.");

                    // When the first user-data item is an UpdaterSafeModeDefinition, the restart
                    // runs its executable instead of the default launcher executable.
                    if ((userData.Count > 0) && (userData[0] is UpdaterSafeModeDefinition definition))
                    {
                        UpdateRestartNeeded(definition.ExecutableToRun);
                    }
                    else
                    {
                        UpdateRestartNeeded();
                    }
                }
            };
        }

        /// <summary>
        /// Used as the process name in the COMPLETED, FAILED and INCOMPLETE log banners.
        /// </summary>
        protected override string UpdateProcessName => "Game updating";

        protected override void OverrideSettings(ILauncherSettings settings)
        {
            var path = LauncherManager.Instance.CurrentRootPath;
            // The root path comes from LauncherManager's current root and is sanitized before the
            // base class uses it.
            settings.RootPath = FilesManager.SanitizePath(path);
        }

        protected override void UpdateStarted()
        {
            // The timer callback is UpdateDownloadSpeed, so the speed label refreshes periodically
            // while the update runs.
            Data.StartTimer(UpdateDownloadSpeed);
        }

        protected override void UpdateDownloadSpeed()
        {
            // Ticks the meter before reading it, so the value reflects the latest sample. A speed
            // of zero or less clears the label instead of leaving stale text.
            Context.Downloader.DownloadSpeedMeter.Tick();

            if (Context.Downloader.DownloadSpeedMeter.DownloadSpeed > 0)
            {
                var speedText = Context.Downloader.DownloadSpeedMeter.FormattedDownloadSpeed;
                LauncherManager.Instance.mainButtonController.SetDownloadingSpeed(speedText);
            }
            else
            {
                LauncherManager.Instance.mainButtonController.SetDownloadingSpeed(string.Empty);
            }
        }

        protected override void UpdateCompleted()
        {
            LauncherManager.Instance.SetDebugMessage("更新完毕，为启动游戏做必要的准备");
            Data.LogStatus(I2.Loc.ScriptLocalization.Updater.UpdateProcessCompleted);
            Context.Logger.Info($"===> [{UpdateProcessName}] process COMPLETED! <===");
            // PlayerPrefs is a main-thread Unity API, which is why this block goes through the
            // dispatcher rather than running inline.
            LauncherManager.Instance.Dispatcher.Invoke(() =>
            {
                // 检查是否需要授权 chmod +x
                var ver = LauncherManager.Instance.launcher.GetCurrentContextVersion();
                // Grants privileges when the key is missing or differs from the current version.
                // For example, if "1.2" is stored and the version is "1.3", privileges are granted
                // and "1.3" is stored. A matching version skips the grant.
                if (!PlayerPrefs.HasKey(PrefKeyLastGrantedPrivilegesVersion) || PlayerPrefs.GetString(PrefKeyLastGrantedPrivilegesVersion) != ver)
                {
                    // Both the game and the launcher executables get the privilege, since
                    // UpdateRestartNeeded starts the launcher executable from the root path.
                    EnsureExecutePrivileges(PathsManager.Combine(Context.Settings.GetGamePath(), Data.GameExecutableName));
                    EnsureExecutePrivileges(PathsManager.Combine(Context.Settings.RootPath, Data.LauncherExecutableName));
                    PlayerPrefs.SetString(PrefKeyLastGrantedPrivilegesVersion, ver);
                    Debug.Log("Need to grant privileges for version " + ver);
                }
                else
                {
                    Debug.Log("No need to grant privileges for version " + ver + " again.");
                }

                // Reported in both branches, so the launcher always reaches the waiting-to-launch
                // state after a completed update.
                LauncherManager.Instance.ReportState(LauncherStates.WaitingToLaunchGame);
                Debug.Log("[Debug] Setting state to ready to launch.. A");
            });
        }

        protected override void UpdateFailed(Exception e)
        {
            Data.LogStatus(I2.Loc.ScriptLocalization.Updater.UpdateProcessFailed);

            // A cancellation is recognized by a case-insensitive "abort" in the message. It is
            // only logged as a warning, and no retry dialog appears.
            if (e.Message.Contains("abort", StringComparison.OrdinalIgnoreCase))
            {
                Debug.Log("[Debug] Update Canceled.. B");
                Context.Logger.Warning(e.Message);
            }
            else
            {
                Debug.Log("[Debug] Update failed.. B");
                Context.Logger.Error(e, $"===> [{UpdateProcessName}] process FAILED! <=== - {e.Message} - {e.StackTrace}");
                
                // The retry dialog is skipped once quitting has been confirmed. Its OK button
                // calls BeginUpdate, which runs the whole update again.
                if (!LauncherManager.Instance.IsQuiteConfirmed)
                {
                    EasyMessageBox.Show(I2.Loc.ScriptLocalization.Updater.tipUpdateProcessFailedAndRetry, null, null, null, false, null, I2.Loc.ScriptLocalization.Updater.textOK, () =>
                        {
                            // retry...
                            BeginUpdate();
                        },
                        null);
                }
            }
        }

        /// <summary>
        /// Restarts by starting a new process first and only then quitting this one.
        /// </summary>
        protected override void UpdateRestartNeeded(string executableName = "")
        {
            Data.LogStatus(I2.Loc.ScriptLocalization.Updater.UpdateRestartNeeded);
            Context.Logger.Info($"===> [{UpdateProcessName}] process INCOMPLETE: restart is needed! <===");
            string executable;

            // An empty or whitespace name falls back to the launcher executable in the root path.
            if (!string.IsNullOrWhiteSpace(executableName))
            {
                executable = PathsManager.Combine(Context.Settings.RootPath, executableName);
            }
            else
            {
                executable = PathsManager.Combine(Context.Settings.RootPath, Data.LauncherExecutableName);
            }

            try
            {
                // The launcher's own command line is passed to the restarted process, each argument
                // quoted. The first element of GetCommandLineArgs is the current program's path,
                // which is left out.
                var arguments = string.Join(" ", Environment.GetCommandLineArgs().Skip(1).Select(a => "\"" + a + "\""));
                ApplicationStarter.StartApplication(executable, arguments);
                // Set before quitting so that Application.Quit does not ask for confirmation. The
                // quit itself runs through the dispatcher.
                LauncherManager.Instance.ForceNoConfirmOnQuit = true;
                LauncherManager.Instance.Dispatcher.Invoke(Application.Quit);
            }
            catch (Exception e)
            {
                // A failed start is routed into UpdateFailed, so the user gets the same retry
                // dialog as for a failed update.
                Context.Logger.Error(null, $"Unable to start the Launcher at {executable}.");
                UpdateFailed(e);
            }
        }

        protected override void StartApp()
        {
            StartGame();
        }

        /// <summary>
        /// Non-Epic builds launch at once. Epic builds launch only from the LogInSucceeded state.
        /// </summary>
        private void StartGame()
        {
            if (LauncherManager.Instance.IsEpicBuild)
            {
                switch (LauncherManager.Instance.EpicLoginState)
                {
                    // LoggedOut does nothing: the game is not launched and no screen is shown.
                    case EpicLoginStates.LoggedOut:
                        break;
                    // Starts the Epic login and shows the logging-in screen. The game is not
                    // started by this call.
                    case EpicLoginStates.NotStarted:
                    {
                        Debug.LogError("Epic登录尚未开始");
                        EpicService.Instance.LoginEpicData();

                        // 显示Epic登录画面
                        LauncherManager.Instance.ShowEpicLoggingInScreen();
                        break;
                    }

                    case EpicLoginStates.LoggingIn:
                    {
                        LauncherManager.Instance.ShowEpicLoggingInScreen();
                        break;
                    }

                    case EpicLoginStates.LogInSucceeded:
                    {
                        CallGameExecutable();
                        break;
                    }
                    
                    case EpicLoginStates.LogInFailed:
                    {
                        LauncherManager.Instance.AlertEpicLoginFailAndForceExit();
                        break;
                    }

                    default:
                        // Any enum value not listed above throws.
                        throw new ArgumentOutOfRangeException();
                }
                
            }
            else
            {
                CallGameExecutable();
            }
        }

        /// <summary>
        /// Builds the command line in a fixed order. It places tag, text language, voice language
        /// and index version first. Optional refresh token, optional EOS config and Epic args
        /// follow, then the prod flag, and the user's own arguments come last.
        /// </summary>
        private void CallGameExecutable()
        {
            try
            {
                var executablePath = PathsManager.Combine(Context.Settings.GetGamePath(), Data.GameExecutableName);
                StringBuilder arguments = new StringBuilder();
                arguments.Append("-tag:" + InfoServer.GetTag());
                arguments.Append(" ");
                arguments.Append(" -languageText:");

                // Maps the preference's display name to the token the game expects. For example,
                // "Chinese (Traditional)" becomes ChineseTraditional, and any unrecognized value
                // falls back to English.
                var text = LauncherManager.Instance.CurrentPreferences.gameLanguage;
                if (string.Equals(text, "English"))
                    arguments.Append("English");
                else if (string.Equals(text, "Chinese (Simplified)"))
                    arguments.Append("ChineseSimplified");
                else if (string.Equals(text, "Chinese (Traditional)"))
                    arguments.Append("ChineseTraditional");
                else if (string.Equals(text, "Japanese"))
                    arguments.Append("Japanese");
                else if (string.Equals(text, "Korean"))
                    arguments.Append("Korean");
                else if (string.Equals(text, "Vietnamese"))
                    arguments.Append("Vietnamese");
                else if (string.Equals(text, "Thai"))
                    arguments.Append("Thai");
                else if (string.Equals(text, "Spanish"))
                    arguments.Append("Spanish");
                else
                    arguments.Append("English");

                arguments.Append(" -languageVoice:");
                // Voice has fewer options than text. "Chinese" maps to ChineseSimplified, and
                // anything else not listed becomes English.
                text = LauncherManager.Instance.CurrentPreferences.audioLanguage;
                if (string.Equals(text, "English"))
                    arguments.Append("English");
                else if (string.Equals(text, "Chinese"))
                    arguments.Append("ChineseSimplified");
                else if (string.Equals(text, "Japanese"))
                    arguments.Append("Japanese");
                else if (string.Equals(text, "Korean"))
                    arguments.Append("Korean");
                else
                    arguments.Append("English");

                var indexVersion = Context.CurrentVersion;
                arguments.Append(" -indexVersion:" + indexVersion);
                
                if (!string.IsNullOrEmpty(EpicSettings.RefreshToken))
                    arguments.Append(" -refreshToken:" + EpicSettings.RefreshToken);

                
                // 拼接
                if (LauncherManager.Instance.IsEpicBuild)
                {
                    // The EOS config is joined with '#' rather than the ':' the other arguments
                    // use, and only on Epic builds with non-empty config text.
                    if (!string.IsNullOrEmpty(EOSManager.Instance.eosConfigText))
                    {
                        arguments.Append(" -eosConfig#" + EOSManager.Instance.eosConfigText);
                    }
                    
                    Debug.Log("EOS config provided: " + !string.IsNullOrEmpty(EOSManager.Instance.eosConfigText));

                }
                
                if (EpicSettings.EpicArgs != null)
                {
                    foreach(var ea in EpicSettings.EpicArgs)
                    {
                        arguments.Append(" ");
                        arguments.Append(ea);
                    }
                }
                
                // 设置PROD环境
                arguments.Append(" -prod:true");

                // 用户设置项 - 增加启动命令相关
                if (!string.IsNullOrWhiteSpace(LauncherManager.Instance.CurrentPreferences.additionalArguments))
                {
                    arguments.Append(" ");
                    arguments.Append(LauncherManager.Instance.CurrentPreferences.additionalArguments);
                }

                GameProcessManager.StartGame(executablePath, arguments.ToString());
                // Only the logged copy masks the refresh token with "***"; the started process
                // receives the real token.
                var loggedArguments = arguments.ToString();
                if (!string.IsNullOrEmpty(EpicSettings.RefreshToken))
                    loggedArguments = loggedArguments.Replace(EpicSettings.RefreshToken, "***");
                Debug.Log("Starting application.. Arguments: " + loggedArguments);
                MediaController.Instance.MuteVideo();
                // Resets the Epic login state to NotStarted after a launch, so the next StartApp
                // on an Epic build goes through login again.
                LauncherManager.Instance.OnEpicLoginStateChanged(EpicLoginStates.NotStarted);
            }
            catch (Exception e)
            {
                // Any exception from building the path or starting the process is logged and shown
                // in a message box with its message appended.
                Debug.LogError("无法启动游戏，错误代码：" + e.Message);
                EasyMessageBox.Show(
                    I2.Loc.ScriptLocalization.Updater.tipFailedToStartGame + e.Message
                    , null, null, null, false, null, "OK", null, null, null, null,
                    null, null, null, null, null, false, null, null, null, null, null,
                    MessageBox.Buttons.Button1, MessageBox.InAnimationTypes.Popup,
                    null, null, MessageBox.OutAnimationTypes.None, null,
                    MessageBox.MessageLayout.Horizontal, MessageBox.MultipleCallBehaviours.ShowNewInstance,
                    MessageBox.DragTypes.TitleOnly);
            }
        }

        public void GenerateDebugReport()
        {
            // Writes the report under a fixed file name.
            GenerateDebugReport("debug_report_launcher.txt");    
        }

        /// <summary>
        /// Unity calls OnDestroy when the object is destroyed; any running download is cancelled
        /// then.
        /// </summary>
        private void OnDestroy()
        {
            if (Context != null && Context.Downloader != null)
            {
                Context?.Downloader?.Cancel();
                Debug.Log("Download canceled");
            }
        }
    }
}
