/*
 * Runs a game launcher as a Unity singleton. Awake sets the ES3 storage folder, loads the saved
 * preferences, starts the info server, downloader, tray icon and quit hooks, and then waits for
 * the remote settings before it sets up the pre-launcher, the video, the Epic login and the
 * console. ReportState is the one state transition: it records the previous and current state,
 * updates a progression record kept in PlayerPrefs, starts any pending launch and refreshes the UI
 * through the Dispatcher. The main button, the tray menu, the quit dialog and the debug console
 * turn user actions into launcher calls such as Init, CancelUpdate and LaunchGame. The preference
 * setters write back through SavePreferences, which then raises PreferenceSaved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BestHTTP;
using DG.Tweening;
using IngameDebugConsole;
using CalviTor.Patch.Core.Client;
using CalviTor.Patch.Core.Client.Advanced.IO.BestHttp;
using CalviTor.Patch.Core.Logging;
using CalviTor.Patch.Launcher.Scripts;
using CalviTor.Patch.Utilities;
using CalviTor.Patch.Utilities.Serializing;
using Microsoft.Win32;
using SolteVo.UI;
using PBEXLauncher.Analytics;
using PBEXLauncher.Common;
using Scripts;
using Unity.Services.Analytics;
using Unity.Services.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;

public class LauncherManager : MonoBehaviour
{
    /// <summary>
    /// Awake stores the first instance here and destroys the GameObject of any later one.
    /// </summary>
    public static LauncherManager Instance;
    [Space] public ContentDownloader downloader = ContentDownloader.BestHttpDownloader;
    [Space] public bool alwaysValidateDownloadResult = true;
    
    /// <summary>
    /// When true, a launch click first re-runs launcher.Init and sets _pendingLaunch. The game then
    /// starts only when ReportState later receives WaitingToLaunchGame.
    /// </summary>
    public bool alwaysRecheckUpdateUponGameLaunch = true;
    
    /// <summary>
    /// Read once in Awake; when false, no BacktraceReportor is created and Update's ?. call skips
    /// it.
    /// </summary>
    public bool initBacktraceLog = true;
    /// <summary>
    /// Read in Start; when false, Unity Services are not initialised here.
    /// </summary>
    public bool initUnityAnalytics = true;

    /// <summary>
    /// When true and IsEpicBuild, ActualLaunchGame skips the after-launch preference (keep open,
    /// close or minimise).
    /// </summary>
    public bool forceQuitLauncherAfterGameLaunchForEpicBuilds = true;
    
    /// <summary>
    /// The file is resolved under the ES3 default directory that Awake sets: DataPath in the
    /// editor, PersistentDataPath in players.
    /// </summary>
    private const string PREFERENCES_FILE_NAME = "preferences.es3";

    /// <summary>
    /// All preferences are stored as one object under this single key.
    /// </summary>
    private const string PREFERENCES_KEY = "tkLauncherPreferences";

    /// <summary>
    /// Set to true only by the OK handler of the exit dialog, so that the next wantsToQuit call
    /// lets the quit through.
    /// </summary>
    private bool quitConfirmed = false;

    /// <summary>
    /// Switched between Flexible and UseTotalProgress by SetDebugOperations when secret mode
    /// toggles.
    /// </summary>
    private LauncherProgressDisplayMode _refreshProgressMode = LauncherProgressDisplayMode.Flexible;
    private bool _useSimpleLogMessage = true;

    /// <summary>
    /// Lets SetStatusMessage drop a message equal to the one just before it.
    /// </summary>
    private string _lastStatusMessage = string.Empty;

    public bool manualUpdate;
    /// <summary>
    /// Both queues are drained by at most one item per frame in Update.
    /// </summary>
    private Queue<string> debugMessageQueue = new Queue<string>();
    private Queue<string> statusMessageQueue = new Queue<string>();
    private EpicLoginStates _epicLoginStates;

    private string _patchFullPath;

    /// <summary>
    /// Loads on first access. LoadPreferences always ends in ValidatePreferences, which replaces
    /// null with defaults, so this getter does not return null.
    /// </summary>
    public PBEXLauncher.Common.LauncherPreferences CurrentPreferences
    {
        get
        {
            if (_currentPreferences == null)
            {
                LoadPreferences();
            }

            return _currentPreferences;
        }
    }

    /// <summary>
    /// Makes ApplicationOnWantsToQuit allow the quit without a dialog. Awake resets it to false,
    /// and ForceQuitWithoutConfirmation sets it.
    /// </summary>
    public bool ForceNoConfirmOnQuit { get; set; }

    public bool IsQuiteConfirmed => quitConfirmed;

    public bool IsSecretMode => _isSecretMode;
    public LauncherProgressDisplayMode RefreshProgressMode => _refreshProgressMode;

    public bool UseSimpleLogMessage => _useSimpleLogMessage;

    public InfoServerSettings CurrentInfoServerSettings { get; set; }
    public string CurrentTag => _currentTag;

    public bool useCdnUploadFriendlyMode = false;

    public bool alwaysValidateLocalFiles;

    /// <summary>
    /// Set by the CloseLauncher after-launch behaviour so that OnLauncherQuitting leaves the game
    /// process running.
    /// </summary>
    public bool DoNotForceKillGameOnQuitFlag { get; set; }

    public EpicLoginStates EpicLoginState => _epicLoginStates;

    public string LocalLauncherVersion => Application.version;

    /// <summary>
    /// Compares without case and surrounding spaces, so " Epic " counts. The value stays false
    /// until the info server settings exist.
    /// </summary>
    public bool IsEpicBuild =>
        CurrentInfoServerSettings != null
        && CurrentInfoServerSettings.currentChannel != null
        && (CurrentInfoServerSettings.currentChannel.ToLower().Trim() == "epic");

    //debug message toggles
    public bool useDebugDownloadAddress;
    public bool loggerLogsToConsole;
    public bool showExtraDebugInfo;
    /// <summary>
    /// Invoked after every ES3 write in SavePreferences.
    /// </summary>
    public Action PreferenceSaved;

    public LauncherBase launcher;
    
    public MainButtonController mainButtonController;
    public GameObject pathLocator;
    public Text tempMsg;

    public GameObject debugMessageGroup;

    public Text LauncherVertionText;
    public Text TagText;
    public GameObject TargetVersionLabel;
    public Text TargetVertionText;
    public Text ChannelSuffixText;
    public PreLauncherManager preLauncher;
    public GameObject epicLoginBusyScreen;

    /// <summary>
    /// ReportState runs UpdateUi through Dispatcher.Invoke and does not call it directly.
    /// </summary>
    public Dispatcher Dispatcher;

    // Awake is called when the script instance is being loaded.
    void Awake()
    {
        // Destroy is deferred by Unity, so a duplicate still runs the rest of this Awake in the
        // current frame.
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(this.gameObject);
        }

        if (Application.isEditor)
        {
            DebugLogManager.EnableKeyboardShortCut = true;
        }

        // When the application quits, the game process is killed unless
        // DoNotForceKillGameOnQuitFlag is set.
        Application.quitting += OnLauncherQuitting;
        CreateTrayIcon();
        // The handler returns false to cancel a quit until the user confirms or a forced quit is
        // flagged.
        Application.wantsToQuit += ApplicationOnWantsToQuit;
        Application.targetFrameRate = 60;
        
        // Must run before the first UpdateUi below, which calls mainButtonController.SetState.
        mainButtonController.Init();

        if (initBacktraceLog)
        {
            _backtraceReportor = new BacktraceReportor();
            _backtraceReportor?.Init();
        }

        // The directory must be set before LoadPreferences below, which reads the preferences file
        // from this default location.
        if (Application.isEditor)
        {
            ES3Settings.defaultSettings.directory = ES3.Directory.DataPath;
        }
        else
        {
            ES3Settings.defaultSettings.directory = ES3.Directory.PersistentDataPath;
        }

        LoadPreferences();
        // On a first run ValidatePreferences copied the current language into the preferences, so
        // this assignment leaves the language as it was.
        I2.Loc.LocalizationManager.CurrentLanguage = CurrentPreferences.launcherApplicationLanguage;

        InfoServer.Init();
        // The tag is read right after InfoServer.Init, before the remote settings arrive, and
        // Update shows it every frame.
        _currentTag = InfoServer.GetTag();

        BestHttpDownloader.init();
        // ReportState queues UpdateUi through the Dispatcher; the direct UpdateUi call after it
        // refreshes the UI immediately.
        ReportState(LauncherStates.LauncherApplicationStarted);
        UpdateUi();

        // If the task has already finished, OnRemoteUrlConfirmed runs synchronously here, before
        // the state becomes FetchingRemoteConfig. Otherwise TaskAwaiter.OnCompleted resumes on the
        // SynchronizationContext that is current now, which CreateTrayIcon keeps WinForms from
        // replacing.
        var infoServerAsync = InfoServer.GetAsync();

        if (infoServerAsync.IsCompleted)
        {
            OnRemoteUrlConfirmed();
        }
        else
        {
            infoServerAsync.GetAwaiter().OnCompleted(OnRemoteUrlConfirmed);
        }

        ReportState(LauncherStates.FetchingRemoteConfig);
        // Clears any forced-quit flag so that a normal quit shows the confirmation dialog again.
        ForceNoConfirmOnQuit = false;
        UpdateUi();
        // Registers the console commands last, after the instance fields they act on are set up.
        SetupCommands();
    }

    async void Start()
    {
        // Runs after Awake. Services must finish InitializeAsync before AnalyticsService.Instance
        // is used for the consent check.
        if (initUnityAnalytics)
        {
            try
            {
                await UnityServices.InitializeAsync();
                await AnalyticsService.Instance.CheckForRequiredConsents();
            }
            catch (ConsentCheckException)
            {
                // Something went wrong and we weren't able to signal the user.
            }
        }
    }

    /// <summary>
    /// Sends the event name and parameters as custom analytics data. Any exception is caught and
    /// logged, so a failed report never interrupts the caller, such as the quit dialog's OK
    /// handler.
    /// </summary>
    public void ReportEvent(AnalyticsCustomEvent customEvent)
    {
        try
        {
            AnalyticsService.Instance
                .CustomData(customEvent.EventName, customEvent.ConstructEventParameter());
            Debug.Log($"Reporting Event: {customEvent.GetDebugDescription()}");
        }
        catch (Exception e)
        {
            Debug.LogError($"Error reporting event to Unity Analytics: {e.Message}");
        }
    }

    private void OnRemoteUrlConfirmed()
    {
        Debug.Log("Launcher Root: " + CurrentInfoServerSettings?.launcher_root_url);
        Debug.Log("Launcher Version: " + CurrentInfoServerSettings?.launcher_version);

        // Without settings (the info server gave none) the ?. operators let the setup below go on.
        ReportEvent(new TagRetrievedEvent(_currentTag, LocalLauncherVersion, CurrentInfoServerSettings?.pc_version, CurrentInfoServerSettings?.currentChannel));

        // The pre-launcher is initialised only after the remote settings have been fetched (or
        // failed).
        preLauncher.Init();

        // A video is requested only when the settings carry a non-empty URL.
        if (CurrentInfoServerSettings != null && !string.IsNullOrEmpty(CurrentInfoServerSettings.launcher_video_url))
        {
            MediaController.Instance.OnRemoteVideoUrlConfirmed(CurrentInfoServerSettings?.launcher_video_url);
        }

        AppsFlyerReporter.Instance.InitSDk();
        
        //this contains logic for current channel.
        if (IsEpicBuild)
        {
            StartLoginForEpic();
        }

        // The comparison ignores case but does not trim, so "True" enables the console shortcut
        // and " true" does not.
        if (CurrentInfoServerSettings != null
            && CurrentInfoServerSettings.allowConsole != null
            && CurrentInfoServerSettings.allowConsole.ToLower() == "true")
        {
            DebugLogManager.EnableKeyboardShortCut = true;
        }

        // Sent on each call of this method, which happens once per Awake.
        AppsFlyerReporter.Instance.OnSendEvent("firstopen_launcher");
    }

    /// <summary>
    /// The GetComponent check means repeated calls add at most one EpicService to this GameObject.
    /// </summary>
    private void StartLoginForEpic()
    {
        var epicService = this.gameObject.GetComponent<EpicService>();
        if (epicService == null)
        {
            this.gameObject.AddComponent<EpicService>();
        }
    }

    /// <summary>
    /// When no progression has been recorded yet (a fresh install), the launcher stops at
    /// WaitingToStartInstall, where the main button opens the path selector. Otherwise the launcher
    /// core starts checking for updates.
    /// </summary>
    public void OnLauncherVersionConfirmed()
    {
        if (Progression == LauncherProgressionRecord.NotStarted)
        {
            ReportState(LauncherStates.WaitingToStartInstall);
            return;
        }

        launcher?.Init();

        if (Progression == LauncherProgressionRecord.NotStarted)
        {
            Progression = LauncherProgressionRecord.DownloadStarted;
        }
    }
    
    /// <summary>
    /// Cached after the first successful FindWindow.
    /// </summary>
    private IntPtr _windowHandle;

    /// <summary>
    /// The language is applied, saved, written into the window title and finally used to rebuild
    /// the tray menu, so every visible text switches together.
    /// </summary>
    public void SetLauncherAppLanguage(string i2Language)
    {
        I2.Loc.LocalizationManager.CurrentLanguage = i2Language;
        CurrentPreferences.launcherApplicationLanguage = i2Language;
        SavePreferences();

        //Set Window Title Bar
        try
        {
            // The window is found by its product-name title once. SetWindowText changes that
            // title, so later changes use the handle found then.
            if (_windowHandle == IntPtr.Zero)
                _windowHandle = FindWindow(null, Application.productName);
            if (_windowHandle != IntPtr.Zero)
            {
                // The title becomes the localised game name, then " v", then Application.version.
                SetWindowText(_windowHandle, I2.Loc.ScriptLocalization.Updater.localizedGameName + " v" + LocalLauncherVersion);
            }
        }
        catch (Exception _)
        {
            // Reached where the user32 calls cannot be made, for example outside a Windows player.
            // The title is then left as it was.
            Debug.LogWarning("Not a windows player, cannot find window handle.");
        }

        // The tray menu item texts are read from the localisation when the menu is built, so the
        // menu must be rebuilt to show the new language.
        SetTrayIconMenu();
    }

    /// <summary>
    /// Update shows one queued message per frame in tempMsg, so a burst of messages appears one
    /// frame each.
    /// </summary>
    public void SetDebugMessage(string message)
    {
        debugMessageQueue.Enqueue(message);
        Debug.Log("[=====]" + message);
    }

    /// <summary>
    /// Only consecutive repeats are dropped: "A", "A", "B", "A" queues "A", "B", "A".
    /// </summary>
    public void SetStatusMessage(string message)
    {
        if (message == _lastStatusMessage)
        {
            return;
        }
        statusMessageQueue.Enqueue(message);
        _lastStatusMessage = message;
        Debug.Log("===MMMM===：" + message);
    }

    private void Update()
    {
        // Gives the Backtrace reporter a tick every frame, when it exists.
        _backtraceReportor?.Update();
        
        if (debugMessageQueue.Count > 0)
        {
            tempMsg.text = debugMessageQueue.Dequeue();
        }

        if (statusMessageQueue.Count > 0)
        {
            // Status messages are dequeued and discarded here; only the queue length appears, in
            // the debug window.
            statusMessageQueue.Dequeue();
        }

        // SetActive is called only when the wanted visibility differs from the current one.
        if (debugMessageGroup.activeSelf != showExtraDebugInfo)
        {
            debugMessageGroup.SetActive(showExtraDebugInfo);
        }

        LauncherVertionText.text = LocalLauncherVersion;
        TagText.text = _currentTag;
        
        ChannelSuffixText.text = GetChannelDisplayCode();

        // launcher is dereferenced without a null check here, so it must be assigned for Update to
        // run.
        var targetVersion = launcher.GetCurrentContextVersion();

        if (!String.IsNullOrEmpty(targetVersion))
        {
            TargetVersionLabel.SetActive(true);
            TargetVertionText.gameObject.SetActive(true);
            TargetVertionText.text = targetVersion;
        }
        else
        {
            TargetVersionLabel.SetActive(false);
            TargetVertionText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Examples: a null or empty channel gives "--", "Epic" gives "-E", " PC " gives "-N", "steam"
    /// gives "-S", and "beta" gives "-beta", keeping the original text untrimmed.
    /// </summary>
    public string GetChannelDisplayCode()
    {
        if (CurrentInfoServerSettings == null
            || String.IsNullOrEmpty(CurrentInfoServerSettings.currentChannel))
        {
            return "--";
        }
        
        if (IsEpicBuild)
        {
            return "-E";
        }

        if (CurrentInfoServerSettings.currentChannel.ToLower().Trim() == "pc")
        {
            return "-N";
        }
        
        if (CurrentInfoServerSettings.currentChannel.ToLower().Trim() == "steam")
        {
            return "-S";
        }

        return "-" + CurrentInfoServerSettings.currentChannel;
    }

    private bool _isSecretMode;
    private string _currentTag;
    
    /// <summary>
    /// Each trigger flips the mode, so a second trigger of the secret gesture turns debug display
    /// back off.
    /// </summary>
    private void OnSecretTriggered()
    {
        _isSecretMode = !_isSecretMode;
        
        //if debug flag on
        SetDebugOperations(_isSecretMode);
    }

    /// <summary>
    /// Debug mode shows total progress and full log messages; normal mode shows flexible progress
    /// and simple messages.
    /// </summary>
    private void SetDebugOperations(bool isDebug)
    {
        if (isDebug)
        {
            _refreshProgressMode = LauncherProgressDisplayMode.UseTotalProgress;
            _useSimpleLogMessage = false;
        }
        else
        {
            _refreshProgressMode = LauncherProgressDisplayMode.Flexible;
            _useSimpleLogMessage = true;
        }
    }

    /// <summary>
    /// The quitting event fires only after wantsToQuit has allowed the quit.
    /// </summary>
    private void OnLauncherQuitting()
    {
        if (DoNotForceKillGameOnQuitFlag)
        {
            return;
        }
        //Kill game process as it will not closed from launcher to be
        GameProcessManager.KillGameProcess();
    }

    /// <summary>
    /// Returning true lets Unity quit. Returning false cancels this quit attempt while the dialog
    /// waits for the user.
    /// </summary>
    private bool ApplicationOnWantsToQuit()
    {
        Debug.Log("ApplicationOnWantsToQuit");

        if (quitConfirmed || ForceNoConfirmOnQuit)
        {
            return true;
        }

        // Only one dialog is shown at a time; further quit requests while it is open just return
        // false.
        if (!_hasExitConfirmationDialogueActive)
        {
            string message = "Exit?";

            // While files are being checked or downloaded, the longer warning text is used.
            if (currentState == LauncherStates.CheckingFilesForUpdate || currentState ==
                LauncherStates.DownloadingFiles)
            {
                message = I2.Loc.ScriptLocalization.Updater.alertExitLauncherConfirm;
            }
            else
            {
                message = I2.Loc.ScriptLocalization.Updater.alertExitLauncherConfirmShortVersion;
            }

            EasyMessageBox.Show(message, null, null, null, false, null, I2.Loc.ScriptLocalization.Updater.textOK, () =>
                {
                    // Set before Application.Quit so that the wantsToQuit call it triggers returns
                    // true at once.
                    quitConfirmed = true;
                    // Missing values are reported as "Unknown", or as "-" for progress when there
                    // is no launcher.
                    ReportEvent(new ManualQuitLauncherEvent(
                        LocalLauncherVersion,
                        CurrentInfoServerSettings?.pc_version ?? "Unknown",
                        string.IsNullOrEmpty(_currentTag)?"Unknown":_currentTag,
                        Progression.ToString(),
                        currentState.ToString(),
                        launcher == null? "-":launcher.Data.CurrentProgress.ToString()));
                    Application.Quit();
                    _hasExitConfirmationDialogueActive = false;
                },
                null, I2.Loc.ScriptLocalization.Updater.textCancel, () =>
                {
                    quitConfirmed = false;
                    _hasExitConfirmationDialogueActive = false;
                });

            // Set after Show; the OK and Cancel callbacks clear it again.
            _hasExitConfirmationDialogueActive = true;
        }

        return false;
    }

    /// <summary>
    /// Goes through ApplicationOnWantsToQuit, so the confirmation dialog applies.
    /// </summary>
    public void OnExitButton()
    {
        Application.Quit();
    }

    public void ForceQuitWithoutConfirmation()
    {
        // Set before Quit so that wantsToQuit lets this quit through without a dialog.
        ForceNoConfirmOnQuit = true;
        Application.Quit();
    }

    public void OnHomeLinkButton()
    {
        Application.OpenURL("https://launcher-home.example/");
    }

    public void OnVideoButton()
    {
        Application.OpenURL("https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID");
    }

    /// <summary>
    /// In a Windows player dataPath is the "&lt;name&gt;_Data" folder next to the executable, so
    /// its parent is the executable's folder.
    /// </summary>
    public string DefaultRootPath => Directory.GetParent(Application.dataPath).FullName;
    public string CurrentRootPath
    {
        get => CurrentPreferences.rootPath;
        // Each assignment writes the whole preferences file immediately.
        set
        {
            CurrentPreferences.rootPath = value;
            SavePreferences();
        }
    }

    private string GetRegistrySubPath()
    {
        return "Software\\" + Application.companyName + "\\" + Application.productName;
    }

    private void DetectPreviousInstall()
    {
    }
    
    private void UpdateUi()
    {
        // The main button is updated for every state, before the path locator is set for that
        // state.
        mainButtonController.SetState(currentState);
        switch (currentState)
        {
            case LauncherStates.LauncherApplicationStarted:
            {
                if (Progression == LauncherProgressionRecord.NotStarted)
                {
                    pathLocator.SetActive(false);
                }
                else
                {
                    pathLocator.SetActive(false);
                }
                break;
            }
            
            case LauncherStates.WaitingToStartInstall:
            {
                pathLocator.SetActive(false);
                break;
            }

            case LauncherStates.CheckingFilesForUpdate:
            {
                pathLocator.SetActive(false);
                break;
            }

            case LauncherStates.DownloadingFiles:
            {
                pathLocator.SetActive(false);
                break;
            }

            case LauncherStates.WaitingToLaunchGame:
            {
                pathLocator.SetActive(false);
                break;
            }

            case LauncherStates.LaunchingGame:
            {
                pathLocator.SetActive(false);
                break;
            }

            case LauncherStates.GameRunning:
                pathLocator.SetActive(false);
                break;

            case LauncherStates.GameExited:
            {
                pathLocator.SetActive(false);
                break;
            }
            case LauncherStates.Error:
                pathLocator.SetActive(false);
                break;
            case LauncherStates.FetchingFullInstallSize:
                pathLocator.SetActive(false);
                break;
            case LauncherStates.WaitingToStartUpdate:
                pathLocator.SetActive(false);
                break;
            case LauncherStates.InitiatingLauncherCore:
                pathLocator.SetActive(false);
                break;
            case LauncherStates.FetchingRemoteConfig:
            // These two states leave the path locator as it is.
            case LauncherStates.DownloadPaused:
                break;
            default:
                // Any state missing from this switch throws, so a new LauncherStates value also
                // needs cases here, in OnMainButtonClick, ReportState and UpdatePreferences.
                throw new ArgumentOutOfRangeException();
        }
    }

    private LauncherStates currentState;
    private LauncherStates previousState;
    private bool _hasExitConfirmationDialogueActive;
    private BacktraceReportor _backtraceReportor;

    public void OnMainButtonClick()
    {
        switch (currentState)
        {
            // During a download the main button acts as cancel.
            case LauncherStates.DownloadingFiles:
                launcher?.CancelUpdate();
                break;

            case LauncherStates.WaitingToLaunchGame:
            case LauncherStates.GameExited:
                if (alwaysRecheckUpdateUponGameLaunch)
                {
                    // Blocks repeated clicks while a re-check started by an earlier click is still
                    // running.
                    if (_pendingLaunch)
                    {
                        return;
                    }

                    _pendingLaunch = true;
                    if (launcher != null)
                    {
                        // Re-checks for updates; the game starts later when ReportState sees
                        // WaitingToLaunchGame with _pendingLaunch set.
                        launcher.Init();
                    }
                    else
                    {
                        goto case LauncherStates.LauncherApplicationStarted;
                    }
                }
                else
                {
                    // Without the re-check option, the game starts at once.
                    ActualLaunchGame();
                }

                break;
            case LauncherStates.WaitingToStartInstall:
            {
                // Shows the selector with the saved path and languages and a busy indicator.
                // GetSpaceRequiredForFullInstall then works out the size, and a failure ends the
                // indicator with an error message.
                PathSelector.Instance.Show(CurrentRootPath, CurrentPreferences.gameLanguage, CurrentPreferences.audioLanguage);
                PathSelector.Instance.BeginRequiredSpaceBusyIndicator();
                GetSpaceRequiredForFullInstall();
                break;
            }
            case LauncherStates.WaitingToStartUpdate:
                // Cleared so that finishing this update does not start the game by itself.
                _pendingLaunch = false;
                launcher?.Init();
                break;

            case LauncherStates.LauncherApplicationStarted:
            case LauncherStates.FetchingRemoteConfig:
            case LauncherStates.CheckingFilesForUpdate:
            case LauncherStates.DownloadPaused:
            case LauncherStates.LaunchingGame:
            case LauncherStates.GameRunning:
            case LauncherStates.Error:
            case LauncherStates.FetchingFullInstallSize:

            case LauncherStates.InitiatingLauncherCore:
                //nothing
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void OnSettingsButtonClick()
    {
        if (SettingsPanel.Instance.IsVisible)
        {
            SettingsPanel.Instance.Hide();
        }
        else
        {
            SettingsPanel.Instance.Show(CurrentPreferences);
        }
    }

    /// <summary>
    /// Every state change goes through here, and previousState keeps the prior value for the debug
    /// window.
    /// </summary>
    public void ReportState(LauncherStates state)
    {
        previousState = currentState;
        currentState = state;
        switch (state)
        {

            case LauncherStates.WaitingToLaunchGame:
                if (alwaysRecheckUpdateUponGameLaunch)
                {
                    // Example: a launch click sets _pendingLaunch and re-runs Init; when the check
                    // ends here, ActualLaunchGame calls ReportState(LaunchingGame) recursively.
                    // That sets GameLaunchAttempted, so by the time this outer call reaches
                    // UpdateUi, currentState is already LaunchingGame.
                    if (_pendingLaunch)
                    {
                        Debug.Log("Pending game launch, launching game...");
                        _pendingLaunch = false;
                        ActualLaunchGame();
                    }
                    else
                    {
                        // Without a pending launch, reaching this state means the files are fully
                        // installed.
                        Progression = LauncherProgressionRecord.DownloadFinished;
                    }
                }
                else
                {
                    Progression = LauncherProgressionRecord.DownloadFinished;
                }

                // Both cases fall through to the shared UI refresh after updating the progression
                // record.
                goto case LauncherStates.LauncherApplicationStarted;
            case LauncherStates.LaunchingGame:
                // set Record to GameLaunchAttempted
                Progression = LauncherProgressionRecord.GameLaunchAttempted;
                goto case LauncherStates.LauncherApplicationStarted;

            case LauncherStates.LauncherApplicationStarted:
            case LauncherStates.FetchingRemoteConfig:
            case LauncherStates.CheckingFilesForUpdate:
            case LauncherStates.DownloadingFiles:
            case LauncherStates.DownloadPaused:
            case LauncherStates.GameRunning:
            case LauncherStates.GameExited:
            case LauncherStates.Error:
            case LauncherStates.FetchingFullInstallSize:
            case LauncherStates.WaitingToStartInstall:
            case LauncherStates.WaitingToStartUpdate:
            case LauncherStates.InitiatingLauncherCore:
                // Each listed state ends with the UI refresh on the dispatcher.
                Dispatcher.Invoke(UpdateUi);
                break;
            default:
                // An unlisted enum value throws before any progression record is changed.
                throw new ArgumentOutOfRangeException(nameof(state), state, null);
        }
    }
    


    private void ActualLaunchGame()
    {
        // The count is kept in PlayerPrefs, so it survives restarts.
        GameLaunchCount++;
        ReportEvent(new LaunchGameEvent(LocalLauncherVersion,
            CurrentInfoServerSettings?.pc_version ?? "NullInfoServer",
            _currentTag,
            Time.realtimeSinceStartup.ToString("F2")));
        // The progression becomes GameLaunchAttempted before the game is actually started.
        ReportState(LauncherStates.LaunchingGame);
        AppsFlyerReporter.Instance.OnSendEvent("startgame_launcher");
        // This uses LauncherBase.Instance rather than the launcher field.
        LauncherBase.Instance.LaunchGame();

        // Epic builds with the force-quit option skip the preference entirely.
        if (!IsEpicBuild ||
            !forceQuitLauncherAfterGameLaunchForEpicBuilds)
        {
            switch (CurrentPreferences.afterLaunchBehaviour)
            {
                case AfterLaunchBehaviour.KeepLauncherOpen:
                    //nothing
                    break;
                case AfterLaunchBehaviour.CloseLauncher:
                    // The flag is set before quitting so that OnLauncherQuitting does not kill the
                    // game that was just started.
                    DoNotForceKillGameOnQuitFlag = true;
                    ForceQuitWithoutConfirmation();
                    break;
                case AfterLaunchBehaviour.MinimizeLauncher:
                    BorderlessWindow.MinimizeWindow();
                    break;
                default:
                    // An unknown behaviour throws after the game has already been launched.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
    
    public void OnLaunchPreLauncher()
    {
        // Opening the pre-launcher cancels a running download.
        if (currentState == LauncherStates.DownloadingFiles)
        {
            launcher.CancelUpdate();
        }
    }

    private const string PrefKeyLauncherProgressionRecord = "PK_LauncherProgressionRecord";
    private const string PrefKeyGameLaunchCount = "PK_LauncherGameLaunchCount";

    public LauncherProgressionRecord Progression
    {
        get
        {
            // A missing key is written as 0 first, so a fresh install reads the enum value with
            // number 0.
            if (!PlayerPrefs.HasKey(PrefKeyLauncherProgressionRecord))
            {
                PlayerPrefs.SetInt(PrefKeyLauncherProgressionRecord, 0);
            }
            return (LauncherProgressionRecord)PlayerPrefs.GetInt(PrefKeyLauncherProgressionRecord);
        }
        set => PlayerPrefs.SetInt(PrefKeyLauncherProgressionRecord, (int) value);
    }

    private int _secretCount = 0;
    private float _lastSecretClickTime = 0f;
    private const float secretInterval = 0.3f;
    private const int secretClickCount = 5;

    /// <summary>
    /// Example: six clicks each within 0.3 s of the previous one. The first click resets the count
    /// to 0, the next five raise it to 5, and the sixth click triggers secret mode and resets the
    /// count.
    /// </summary>
    public void OnSecretClicked()
    {
        // 如果两次点击时间在 interval 内
        if (Time.time - _lastSecretClickTime < secretInterval)
        {
            _secretCount++;

            // 达到 5 次
            if (_secretCount >= secretClickCount)
            {
                _secretCount = 0; // 重置计数
                OnSecretTriggered();
            }
        }
        else
        {
            // 时间间隔过长，重置计数
            _secretCount = 0;
        }

        _lastSecretClickTime = Time.time;
    }

    public void DebugResetProgressionRecord()
    {
        // The next read of Progression writes 0 back under this key.
        PlayerPrefs.DeleteKey(PrefKeyLauncherProgressionRecord);
    }

    private void DebugResetSelectedPathRecord()
    {
        // The empty path is saved as is; ValidatePreferences fills in the default only on the next
        // load, so CurrentRootPath stays empty until then.
        CurrentPreferences.rootPath = "";
        SavePreferences();
    }
    private void DebugClearLaunchGameCount()
    {
        PlayerPrefs.DeleteKey(PrefKeyGameLaunchCount);
    }
    private void DebugOpenDownloadFolder()
    {
        // Passes the local folder path to OpenURL so that the operating system opens it.
        Application.OpenURL(CurrentRootPath);
    }
    private void DebugClearSelectedPathDirectory()
    {
    }

    /// <summary>
    /// Builds a separate updating context that has only a Repairer step and indexes the remote
    /// build without downloading. The context is kept in _firstTimeInstallContext so
    /// RebuildFirstTimeInstallDefinitionSubset can work out the size again when languages change.
    /// </summary>
    private void GetSpaceRequiredForFullInstall()
    {
        var progressReporter = new ProgressReporter();
        var config = new LauncherSettings
        {
            PatchDownloadAttempts = 3,
            AppDataPath = Application.persistentDataPath,
            DebugMode = true,
        };

        _firstTimeInstallContext = new UpdatingContext(config, progressReporter);
        _firstTimeInstallContext.Logger = new UnityConsoleLogger();
        _firstTimeInstallContext.Serializer = new JsonSerializer();

        var repairer = new Repairer(_firstTimeInstallContext);
        _firstTimeInstallContext.RegisterUpdateStep(repairer);

        try
        {
            _firstTimeInstallContext.InitializeForIndexOnly();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            OnFirstTimeInstallSizeConfirmFailed(e.Message);
        }
    }

    /// <summary>
    /// Ends the path selector's busy indicator with the size found.
    /// </summary>
    public void OnFirstTimeInstallSizeConfirmed(long size)
    {
        PathSelector.Instance.EndRequiredSpaceBusyIndicator(size);
    }

    public void OnFirstTimeInstallSizeConfirmFailed(string message)
    {
        PathSelector.Instance.EndRequiredSpaceBusyIndicator(message);
    }

    /// <summary>
    /// Example: with the UI in "Chinese (Traditional)", the selector gets that name as the game
    /// language and "Chinese" as the audio language. Unlike the install path, it uses the current
    /// UI language rather than the saved language preferences.
    /// </summary>
    public void OnManualLocateClicked()
    {
        string language = I2.Loc.LocalizationManager.CurrentLanguage;
        if (language == "Chinese (Simplified)" || language == "Chinese (Traditional)")
        {
            language = "Chinese";
        }

        PathSelector.Instance.Show(CurrentRootPath,
            I2.Loc.LocalizationManager.CurrentLanguage,
            language);
    }

    private bool textureInited = false;

    Texture2D textureBg;

    private void OnGUI()
    {
        if (!showExtraDebugInfo)
        {
            return;
        }

        // A 1x1 texture is created once and stretched over the whole box.
        if (!textureInited)
        {
            textureBg = new Texture2D(1, 1);
            textureBg.SetPixel(0, 0, new Color(0, 0, 0, 0.9f)); // Semi-transparent black
            textureBg.Apply();
            textureInited = true;
        }

        // Create a highlight box around the Label
        float labelHeight = 300; // Height of the Label element you want to highlight
        float boxWidth = 500; // Width of the box. Adjust this to your needs.
        Rect boxHighlightRect = new Rect(10, 10, boxWidth, labelHeight);
        GUI.DrawTexture(boxHighlightRect, textureBg);

        // Begin a window to contain our label
        GUILayout.Window(0, boxHighlightRect, id =>
        {
            GUILayout.Label("Launcher App Progression Record: " + Progression.ToString());
            GUILayout.Label("Launcher Current State: " + currentState.ToString());
            GUILayout.Label("Launcher Last State: " + previousState.ToString());
            GUILayout.Label("Current root path: " + CurrentRootPath);

            if (GUILayout.Button("Delete Progression Record"))
            {
                DebugResetProgressionRecord();
            }

            if (GUILayout.Button("Delete Selected Root Path Record"))
            {
                DebugResetSelectedPathRecord();
            }

            GUILayout.Label("MessageQueue Length " + statusMessageQueue.Count);
            GUILayout.Label("DebugQueue Length " + debugMessageQueue.Count);
            GUILayout.Label("Game Launch Count " + GameLaunchCount);
            GUILayout.Label("Do Not Kill Game on Quit Flag " + DoNotForceKillGameOnQuitFlag);
        }, "DebugWindow");
    }

    /// <summary>
    /// The methods are named with nameof, so renaming a method keeps its command linked.
    /// </summary>
    private void SetupCommands()
    {
        DebugLogConsole.AddCommandInstance("abort",
            "Abort any active downloads",
            nameof(AbortDownloads),
            this);
        DebugLogConsole.AddCommandInstance("resetprogression",
            "Reset launcher progression",
            nameof(DebugResetProgressionRecord),
            this);
        DebugLogConsole.AddCommandInstance("resetpath",
            "Reset selected path record",
            nameof(DebugResetSelectedPathRecord),
            this);
        DebugLogConsole.AddCommandInstance("opendownloadfolder",
            "Open download folder",
            nameof(DebugOpenDownloadFolder),
            this);
    }

    private void AbortDownloads()
    {
        launcher?.CancelUpdate();
    }

    /// <summary>
    /// The path is saved before Init so that the launcher reads the new root. The progression is
    /// then marked DownloadStarted.
    /// </summary>
    public void BeginFullInstallToPath(string path)
    {
        CurrentRootPath = path;
        Debug.Log("Begin full install to path: " + path);
        launcher?.Init();
        Progression = LauncherProgressionRecord.DownloadStarted;
    }

    public int GameLaunchCount
    {
        // Reads 0 when the key is missing, for example after DebugClearLaunchGameCount.
        get => PlayerPrefs.GetInt(PrefKeyGameLaunchCount, 0);
        set => PlayerPrefs.SetInt(PrefKeyGameLaunchCount, value);
    }

    #region Preferences

    private bool _pendingLaunch;

    private PBEXLauncher.Common.LauncherPreferences _currentPreferences;

    /// <summary>
    /// When the file is missing or cannot be read, the field stays null or is set to null.
    /// ValidatePreferences then builds defaults and saves them, which overwrites an unreadable
    /// file.
    /// </summary>
    private void LoadPreferences()
    {
        if (ES3.FileExists(PREFERENCES_FILE_NAME))
        {
            try
            {
                _currentPreferences = ES3.Load<PBEXLauncher.Common.LauncherPreferences>(PREFERENCES_KEY, PREFERENCES_FILE_NAME);
            }
            catch (Exception e)
            {
                Debug.LogError("Error while loading preferences: " + e.Message);
                _currentPreferences = null;
            }
        }

        ValidatePreferences();
    }

    /// <summary>
    /// Writes the whole preferences object under one key and then notifies listeners. The callers
    /// decide when a write is needed.
    /// </summary>
    private void SavePreferences()
    {
        ES3.Save(PREFERENCES_KEY, _currentPreferences, PREFERENCES_FILE_NAME);

        PreferenceSaved?.Invoke();
    }

    private void ValidatePreferences()
    {
        // First run: every field gets a default taken from the current UI language and install
        // folder, and the result is saved at once.
        if (_currentPreferences == null)
        {
            _currentPreferences = new PBEXLauncher.Common.LauncherPreferences();
            _currentPreferences.launcherApplicationLanguage = I2.Loc.LocalizationManager.CurrentLanguage;
            _currentPreferences.gameLanguage = I2.Loc.LocalizationManager.CurrentLanguage;
            // Any language name containing "chinese" in any case, such as "Chinese (Simplified)",
            // maps to the single audio language "Chinese".
            if (I2.Loc.LocalizationManager.CurrentLanguage.ToLower().Contains("chinese"))
            {
               _currentPreferences.audioLanguage = "Chinese";
            }
            else
            {
                _currentPreferences.audioLanguage = I2.Loc.LocalizationManager.CurrentLanguage;
            }
            _currentPreferences.rootPath = DefaultRootPath;
            _currentPreferences.afterLaunchBehaviour = AfterLaunchBehaviour.MinimizeLauncher;
            _currentPreferences.additionalArguments = string.Empty;
            _currentPreferences.exitButtonBehaviour = ExitButtonBehaviour.CloseLauncher;
            _currentPreferences.launchAtStartup = false;

            SavePreferences();
            return;
        }

        // Only the four string fields are repaired when blank or whitespace, and the file is saved
        // once if any were repaired. The enum and bool fields are kept as loaded.
        bool shouldSavePreferences = false;
        
        if (string.IsNullOrWhiteSpace(_currentPreferences.launcherApplicationLanguage))
        {
            _currentPreferences.launcherApplicationLanguage = I2.Loc.LocalizationManager.CurrentLanguage;
            shouldSavePreferences = true;
        }
        
        if (string.IsNullOrWhiteSpace(_currentPreferences.gameLanguage))
        {
            _currentPreferences.gameLanguage = I2.Loc.LocalizationManager.CurrentLanguage;
            shouldSavePreferences = true;
        }
        
        if (string.IsNullOrWhiteSpace(_currentPreferences.audioLanguage))
        {
            if (I2.Loc.LocalizationManager.CurrentLanguage.ToLower().Contains("chinese"))
            {
                _currentPreferences.audioLanguage = "Chinese";
            }
            else
            {
                _currentPreferences.audioLanguage = I2.Loc.LocalizationManager.CurrentLanguage;
            }
            shouldSavePreferences = true;
        }
        
        if (string.IsNullOrWhiteSpace(_currentPreferences.rootPath))
        {
            _currentPreferences.rootPath = DefaultRootPath;
            shouldSavePreferences = true;
        }
        if (shouldSavePreferences)
        {
            SavePreferences();
        }
    }

    private UpdatingContext _firstTimeInstallContext;

    private void RebuildFirstTimeInstallDefinitionSubset()
    {
        // This does nothing until GetSpaceRequiredForFullInstall has produced a context with a
        // build definition.
        if (_firstTimeInstallContext != null && _firstTimeInstallContext.CurrentBuildDefinition != null)
        {
            // The entry subset is narrowed to the one chosen game language and the one chosen
            // audio language.
            _firstTimeInstallContext.CurrentBuildDefinition
                .UpdateCustomizedEntrySubset(new string[]{CurrentPreferences.gameLanguage}, new string[]{CurrentPreferences.audioLanguage}, false);
            // The new size from the runner is shown in the path selector.
            long size = _firstTimeInstallContext.Runner.GetProgressAmount();
            PathSelector.Instance.EndRequiredSpaceBusyIndicator(size);
        }
    }

    public void UpdatePreferences(PBEXLauncher.Common.LauncherPreferences preferences)
    {
        // Only a change of game or audio language rebuilds the install subset.
        if (CurrentPreferences.audioLanguage != preferences.audioLanguage ||
            CurrentPreferences.gameLanguage != preferences.gameLanguage)
        {
            CurrentPreferences.audioLanguage = preferences.audioLanguage;
            CurrentPreferences.gameLanguage = preferences.gameLanguage;
            RebuildFirstTimeInstallDefinitionSubset();

            // All listed states take no action here; a state outside the list throws
            // ArgumentOutOfRangeException.
            switch (currentState)
            {
                case LauncherStates.LauncherApplicationStarted:
                case LauncherStates.FetchingRemoteConfig:
                case LauncherStates.CheckingFilesForUpdate:
                case LauncherStates.DownloadingFiles:
                case LauncherStates.DownloadPaused:
                case LauncherStates.WaitingToLaunchGame:
                case LauncherStates.LaunchingGame:
                case LauncherStates.GameRunning:
                case LauncherStates.GameExited:
                case LauncherStates.Error:
                case LauncherStates.FetchingFullInstallSize:
                    break;
                case LauncherStates.WaitingToStartInstall:
                    break;
                case LauncherStates.WaitingToStartUpdate:
                    break;
                case LauncherStates.InitiatingLauncherCore:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        // Only the path, the after-launch behaviour and the arguments are copied from the
        // argument. The exit-button behaviour, startup flag and launcher language keep their
        // current values.
        CurrentPreferences.rootPath = preferences.rootPath;
        CurrentPreferences.afterLaunchBehaviour = preferences.afterLaunchBehaviour;
        CurrentPreferences.additionalArguments = preferences.additionalArguments;

        SavePreferences();
    }

    public void SetGameLanguage(string language)
    {
        // As in the other setters, an unchanged value causes no write. A new value is saved before
        // the install size is worked out again.
        if (CurrentPreferences.gameLanguage != language)
        {
            CurrentPreferences.gameLanguage = language;
            SavePreferences();
            RebuildFirstTimeInstallDefinitionSubset();
        }
    }

    public void SetAudioLanguage(string language)
    {
        if (CurrentPreferences.audioLanguage != language)
        {
            CurrentPreferences.audioLanguage = language;
            SavePreferences();
            RebuildFirstTimeInstallDefinitionSubset();
        }
    }

    public void SetAfterLaunchBehaviour(AfterLaunchBehaviour behaviour)
    {
        if (CurrentPreferences.afterLaunchBehaviour != behaviour)
        {
            CurrentPreferences.afterLaunchBehaviour = behaviour;
            SavePreferences();
        }
    }

    public void SetCloseButtonBehaviour(ExitButtonBehaviour behaviour)
    {
        if (CurrentPreferences.exitButtonBehaviour != behaviour)
        {
            CurrentPreferences.exitButtonBehaviour = behaviour;
            SavePreferences();
        }
    }

    public void SetAutoStartup(bool autoStartup)
    {
        if (CurrentPreferences.launchAtStartup != autoStartup)
        {
            CurrentPreferences.launchAtStartup = autoStartup;

            // The registry is changed only in a Windows player, never in the editor, but the
            // preference is saved on every platform.
            if (!Application.isEditor && Application.platform == RuntimePlatform.WindowsPlayer)
            {
                // HKCU Run entries start a program at user logon. OpenSubKey returns null if the
                // key is missing, and the ?. calls then skip it.
                RegistryKey runKey =
                    Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                // The fixed value name both adds and removes the entry; DeleteValue with false
                // does not throw when the entry is absent.
                if (autoStartup)
                {
                    //add
                    runKey?.SetValue("Phantom Blade EX Launcher", PreLauncherManager.LauncherExecutablePath);
                }
                else
                {
                    //remove
                    runKey?.DeleteValue("Phantom Blade EX Launcher", false);
                }
                runKey?.Close();
            }

            SavePreferences();
        }
    }

    public void SetAdditionalArguments(string arguments)
    {
        if (CurrentPreferences.additionalArguments != arguments)
        {
            CurrentPreferences.additionalArguments = arguments;
            SavePreferences();
        }
    }
    
    #endregion

    /// <summary>
    /// Renames the launcher's main window; used by SetLauncherAppLanguage.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern bool SetWindowText(IntPtr hwnd, string lpString);

    /// <summary>
    /// Looks up a top-level window by its exact title; a null class name matches any window class.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern IntPtr FindWindow(string className, string windowName);
    
    #region TrayIcon

    private NotifyIcon _trayIcon;

    /// <summary>
    /// Called from Awake before the first await, so the context it protects is still Unity's own.
    /// </summary>
    private void CreateTrayIcon()
    {
        // Otherwise the first WinForms control replaces the main thread's SynchronizationContext,
        // and awaits on the main thread would no longer come back.
        WindowsFormsSynchronizationContext.AutoInstall = false;
        // The icon is visible as soon as it is created, with the system default application icon
        // and the product name as tooltip.
        _trayIcon = new NotifyIcon { Icon = System.Drawing.SystemIcons.Application, Text = Application.productName, Visible = true };
        SetTrayIconMenu();
    }
 
    /// <summary>
    /// Each call builds a new menu and replaces the previous one, so that the item texts follow the
    /// current language.
    /// </summary>
    private void SetTrayIconMenu()
    {
        if (_trayIcon == null)
        {
            return;
        }

        // Create a context menu
        ContextMenuStrip contextMenu = new ContextMenuStrip();

        // Add "Show main window" to the context menu
        contextMenu.Items.Add(I2.Loc.ScriptLocalization.Updater.textShowLauncherMainWindow, null, (sender, args) => { BorderlessWindow.RestoreWindow(); });

        // Add "Exit" to the context menu
        contextMenu.Items.Add(I2.Loc.ScriptLocalization.Updater.textExitLauncher, null, (sender, args) =>
        {
            BorderlessWindow.RestoreWindow();
            // Restores the window, then quits through a coroutine after the frame ends rather than
            // inside the menu click handler.
            StartCoroutine(ForceQuitOnNextFrame());
        });

        // Assign the context menu to the NotifyIcon
        contextMenu.Renderer = new MyRenderer();

        _trayIcon.ContextMenuStrip = contextMenu;

        Debug.Log("Tray icon menu set");
    }

    /// <summary>
    /// Waits for the end of the current frame, then quits without the confirmation dialog.
    /// </summary>
    private IEnumerator ForceQuitOnNextFrame()
    {
        yield return new WaitForEndOfFrame();
        ForceQuitWithoutConfirmation();
    }

    #endregion

    public void VerifyGameFiles()
    {
        // Hashes every local file of the chosen languages and downloads those that differ.
        launcher?.Init(true);
    }

    /// <summary>
    /// The visible busy screen is what later makes OnEpicLoginStateChanged launch the game or show
    /// the failure alert.
    /// </summary>
    public void ShowEpicLoggingInScreen()
    {
        epicLoginBusyScreen.SetActive(true);
    }

    public void OnEpicLoginStateChanged(EpicLoginStates state)
    {
        // The state is stored before handling, so EpicLoginState reflects it even for states that
        // do nothing.
        _epicLoginStates = state;
        switch (state)
        {
            case EpicLoginStates.NotStarted:
                //nothing
                break;
            case EpicLoginStates.LoggingIn:
                //nothing
                break;
            case EpicLoginStates.LogInSucceeded:
                // This launches through launcher.LaunchGame and bypasses ActualLaunchGame, so no
                // launch count, events or after-launch behaviour apply.
                if (epicLoginBusyScreen.activeSelf)
                {
                    epicLoginBusyScreen.SetActive(false);
                    //We are launching from Epic Game Store, and we are not initiated from pre-launcher
                    //launch directly.
                    launcher.LaunchGame();
                }
                break;
            case EpicLoginStates.LogInFailed:
                // A failure while the busy screen is hidden is recorded but not shown.
                if (epicLoginBusyScreen.activeSelf)
                {
                    AlertEpicLoginFailAndForceExit();
                }
                break;
            case EpicLoginStates.LoggedOut:
                //nothing
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(state), state, null);
        }
    }

    public void AlertEpicLoginFailAndForceExit()
    {
        // The dialog has only an OK button, and it quits without a second confirmation.
        EasyMessageBox.Show(
            I2.Loc.ScriptLocalization.Updater.alertEpicLogginFailAndRestart, null, null, null,
            false, null, I2.Loc.ScriptLocalization.Updater.textOK, () =>
            {
                ForceQuitWithoutConfirmation();
            });
    }
}
