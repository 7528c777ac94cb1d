/*
 * Checks whether a newer launcher build exists, downloads its archive into a cache under the temp
 * folder, and hands off to a bundled updater executable to install it. CompareVersions runs three
 * lookups (remote, local, cached) in parallel, then sorts the difference by Version component into
 * Major, Minor or Build and picks a path from that. Background tasks mostly queue closures through
 * Dispatch instead of touching Unity objects, and Update runs one queued closure per frame on the
 * main thread. Update also pushes button, hint and progress state to every registered
 * VersionUpdaterControl. A completed, hash-checked download writes cached_version.info and leads
 * to LaunchPreLauncher, which copies the updater to the staging folder and starts it with the
 * launcher's process id, paths and arguments.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using SolteVo.UI;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class PreLauncherManager : MonoBehaviour
{
    public const string PreLauncherExeName = "PreLauncher.exe";

    public const string PreLauncherDirectoryName = "PreLauncher";

    public const string LauncherReleaseNoteFileName = "launcher_release_note.txt";

    public const string CacheDirectoryName = "Cache";

    public const string CacheVersionInfoFileName = "cached_version.info";
    
    public const string LauncherLocalVersionFileName = "version.data";

    /// <summary>
    /// All update files live under the OS temp folder: the updater copy in the PreLauncher
    /// subfolder, and downloaded archives plus cached_version.info in the Cache subfolder.
    /// </summary>
    public static string StagingRoot => Path.Combine(Path.GetTempPath(), "LauncherUpdate");

    private string StagingPreLauncherRootPath => Path.Combine(StagingRoot, PreLauncherDirectoryName);

    /// <summary>
    /// For version 1.2.3 this yields launcher_v1.2.3_full.json, which is fetched relative to
    /// RemoteRootUrl when getVersionMetadataFromSeparateJson is set.
    /// </summary>
    public static string GetVersionEntryJsonFileName(string version) => $"launcher_v{version}_full.json";

    /// <summary>
    /// When true, both the root URL and the wanted version come from LauncherManager's info-server
    /// settings. When false, the root is nonTagControlledRemoteRootUrl and the newest entry of its
    /// index is the target.
    /// </summary>
    public bool useTagControlledVersioning = true;

    public bool getVersionMetadataFromSeparateJson = true;

    public string nonTagControlledRemoteRootUrl;

    public float quitApplicationDelay = 2f;

	/// <summary>
	/// Last text accepted by SetStatusText; an identical follow-up text is dropped, so the status
	/// queue only holds changes.
	/// </summary>
	string _lastStatus = string.Empty;

    public bool autoDownloadLauncher = true;

    public bool autoLaunchPreLauncher = true;

    public const string LauncherRemoteVersionIndexFileName = "launcher_index.json";

    /// <summary>
    /// Filled by SetStatusText and drained one item per frame in Update, which writes the text to
    /// statusText and to every registered control's hint.
    /// </summary>
    Queue<string> _statusDispatcherQueue = new Queue<string>();

    /// <summary>
    /// Closures that touch Unity objects. Dispatch enqueues from any thread, and Update invokes
    /// them one per frame, in order.
    /// </summary>
    ConcurrentQueue<Action> _actionDispatcherQueue = new ConcurrentQueue<Action>();

    /// <summary>
    /// Download progress from 0 to 1. Any value outside that range, such as the initial -1, makes
    /// Update clear the progress bar and the percentage text.
    /// </summary>
    float _currentDownloadProgress = -1f;

    /// <summary>
    /// Passed to the downloader as ChunkCount and ParallelDownload each time
    /// DownloadLauncherArchive starts a download.
    /// </summary>
    public int downloadChunkCount = 4;

    public bool parallelDownload = true;

    public const string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

    /// <summary>
    /// Set by LauncherNormalLogic, so the launcher's normal start path is entered at most once per
    /// component lifetime.
    /// </summary>
    bool _isNormalLogicRunning = false;

    public GameObject quittingUI;

    public Text localVersionText;

    public Text remoteVersionText;

    public Text cachedVersionText;

    public Text statusText;

    public GameObject debugPanel;

    public Button updateLauncherButton;

    public Text updateLauncherButtonText;

    public Text updateLauncherHintText;

    public Image downloadLauncherProgressbar;

    public Text downloadLauncherPercentageText;

    public Text tagText;

    /// <summary>
    /// Decides what OnButtonUpdateLauncher does on the next click. It is set by Init,
    /// CompareVersions, HandleCachedLatestVersion and the failed-download path.
    /// </summary>
    LauncherUpdateButtonFunction _updateButtonFunction;

    /// <summary>
    /// Starts at 0.0.0 and falls back to a 0.0.0 entry when the remote lookup yields nothing. Its
    /// fileName gives the download URL and cache path, and its hash is what downloads are checked
    /// against.
    /// </summary>
    VersionEntry _remoteVersionEntry = new VersionEntry() { version = "0.0.0" };

    /// <summary>
    /// Guards LaunchPreLauncher; only a thrown Process.Start clears it again.
    /// </summary>
    bool _prelauncherLaunched;

    enum LauncherUpdateButtonFunction
    {
        CheckUpdate,
        Download,
        RestartToUpdate
    }

    Downloader.DownloadService _launcherDownloader;

    string _localVersion;

    /// <summary>
    /// Stays 0.0.0 unless GetCachedLauncherVersion finds the archive named in cached_version.info
    /// and, when validation is on, that archive's hash matches.
    /// </summary>
    string _cachedVersion;

    string _cachedVersionArchivePath;

    /// <summary>
    /// Governs the hash check for an archive already in the cache and for a freshly downloaded one.
    /// When false, the file being present is enough.
    /// </summary>
    public bool validateCachedArchiveHash = true;

    public float onStartCheckDelay = 0.5f;

    Task[] getVersionTasks;

    bool _isDownloading;

    /// <summary>
    /// The most significant Version component in which remote is ahead of local, as computed by
    /// CheckUpdateType.
    /// </summary>
    enum UpdateType
    {
        None,
        Major,
        Minor,
        Build
    }

    UpdateType _updateType;

    /// <summary>
    /// Controls that mirror this manager's button, hint and progress state. Registering a control
    /// also wires its button to OnButtonUpdateLauncher.
    /// </summary>
    List<VersionUpdaterControl> _uiControls = new List<VersionUpdaterControl>();

    /// <summary>
    /// State mirrored to the registered controls: Update copies these fields to every control each
    /// frame. The two strings are localization keys, not display text.
    /// </summary>
    bool _vUpdateButtonInteractable = true;
    string _vUpdateButtonKey = "";
    string _vHintTextKey = "";

    /// <summary>
    /// PlayerPrefs key holding the version the user answered "Not now" for. That version is not
    /// prompted again until ResetDeclinedVersion deletes the key.
    /// </summary>
    private const string PrefKeyDeclinedUpdateVersion = "PK_DeclinedUpdateVersion";

    [Serializable]
    public class DummyVersionSettings
    {
        public string version;

        void Set()
        {
            
        }
    }

    public List<DummyVersionSettings> dummyVersions;

    /// <summary>
    /// Wires the panel button and puts it in the CheckUpdate state. The first CompareVersions is
    /// then scheduled through Invoke, so it runs on the main thread after onStartCheckDelay
    /// seconds.
    /// </summary>
    public void Init()
    {
        updateLauncherButton.onClick.AddListener(OnButtonUpdateLauncher);
        updateLauncherButton.interactable = true;
        _updateButtonFunction = LauncherUpdateButtonFunction.CheckUpdate;
        updateLauncherButtonText.text = "检查更新";
        updateLauncherHintText.text = "";
        _vUpdateButtonInteractable = true;
        _vUpdateButtonKey = "Settings/launcherUpdater_CheckUpdate";
        _vHintTextKey = "";
        Invoke(nameof(CompareVersions), onStartCheckDelay);
    }

    void Dispatch(Action action)
    {
        // A null action is logged and dropped rather than queued, so Update never invokes null.
        if (action == null)
        {
            Debug.LogError("Action is null");
            return;
        }
        _actionDispatcherQueue.Enqueue(action);
    }

    /// <summary>
    /// Started on the main thread by Invoke or a button. It dispatches the "checking" UI state,
    /// waits for the three lookups, then branches on local, remote and cached versions. A failed
    /// remote lookup shows up as remote 0.0.0, which lands in the final else branch.
    /// </summary>
    async void CompareVersions()
    {
	    Debug.Log("Comparing launcher versions...");
        Dispatch(
            () =>
            {
                updateLauncherButton.interactable = false;
                updateLauncherHintText.text = "正在检查更新...";
                _vUpdateButtonInteractable = false;
                _vHintTextKey = "Settings/launcherUpdater_CheckingUpdate";
            });
        // All three lookups must finish before comparing. GetLocalLauncherVersion only completes
        // after Update has run its dispatched action, so this await finishes only while frames
        // keep ticking.
        getVersionTasks = new Task[3];

        getVersionTasks[0] = Task.Run(GetRemoteLauncherVersion);
        getVersionTasks[1] = Task.Run(GetLocalLauncherVersion);
        getVersionTasks[2] = Task.Run(GetCachedLauncherVersion);
        await Task.WhenAll(getVersionTasks);

        Debug.Log("All done");
        // _localVersion is assigned inside an action queued through Dispatch. It only holds a
        // value once Update has run that action on the main thread; its task waits for that.
        var localVersion = new Version(_localVersion);
        var remoteVersion = new Version(_remoteVersionEntry.version);
        var cachedVersion = new Version(_cachedVersion);
        // Example: local 1.4.2 gives Minor against remote 1.5.0, Major against 2.0.0 and Build
        // against 1.4.3.
        _updateType = CheckUpdateType(localVersion, remoteVersion);
        if (localVersion < remoteVersion)
        {
            Debug.Log("Remote version is newer than local version.");

            // An archive already cached for exactly the remote version needs no download. Major
            // goes straight to the updater through HandleCachedLatestVersion. Minor and Build show
            // a Restart button and also let the normal launcher start proceed.
            if (cachedVersion == remoteVersion)
            {
                HandleCachedLatestVersion();
                if ((_updateType == UpdateType.Minor || _updateType == UpdateType.Build) && !_isNormalLogicRunning)
                    LauncherNormalLogic();
            }
            else
            {
                // 0.0.0 means no valid cached archive was found. Any other cached version here
                // differs from remote, so its archive is deleted before a new one is fetched.
                if (_cachedVersion != "0.0.0")
                {
                    Debug.LogWarning("Found cached version but it's not up to date, deleting cached version");
                    File.Delete(_cachedVersionArchivePath);
                }

                switch (_updateType)
                {
                    case UpdateType.None:
                        break;
                    // Major updates download without asking and show the modal panel. The normal
                    // launcher start is not entered on this path; completion leads to the updater
                    // through OnDownloadFileCompleted.
                    case UpdateType.Major:
                        ModalUpdatePanel.Instance.Show();
                        updateLauncherHintText.text = "正在下载更新...";
                        _vHintTextKey = "Settings/launcherUpdater_DownloadingUpdate";
                        // The URL is the remote root joined with the entry's fileName, the same
                        // name later used for the cache path and the updater's -archivePath.
                        var remoteVersionUrl = new Uri(RemoteRootUrl).Append(_remoteVersionEntry.fileName).ToString();
                        await Task.Run(() => DownloadLauncherArchive(remoteVersionUrl));
                        break;
                    case UpdateType.Minor: //Prompt for update
                        // The user is asked only when the stored declined version differs from
                        // this remote version. After "Not now", later checks of the same version
                        // take the else branch: a Download button, and the launcher continues.
                        if (PlayerPrefs.GetString(PrefKeyDeclinedUpdateVersion, "") != _remoteVersionEntry.version)
                        {
                            // The "Update" callback starts the download the same way a Major
                            // update does. The "Not now" callback records the decline, offers the
                            // Download button and continues the normal start.
                            EasyMessageBox.Show(
                                "Launcher update update available, update now?", 
                                null, 
                                null, 
                                null, 
                                false, 
                                null, 
                                "Update", 
                                () =>
                                {
                                    ModalUpdatePanel.Instance.Show();
                                    updateLauncherHintText.text = "正在下载更新...";
                                    _vHintTextKey = "Settings/launcherUpdater_DownloadingUpdate";
                                    var remoteVersionUrl1= new Uri(RemoteRootUrl).Append(_remoteVersionEntry.fileName).ToString();
                                    Task.Run(() => DownloadLauncherArchive(remoteVersionUrl1));
                                },
                                null, 
                                "Not now", 
                                () =>
                                {
                                    PlayerPrefs.SetString(PrefKeyDeclinedUpdateVersion, _remoteVersionEntry.version);
                                    PlayerPrefs.Save();
                                    Dispatch(
                                        () =>
                                        {
                                            _updateButtonFunction = LauncherUpdateButtonFunction.Download;
                                            updateLauncherButton.interactable = true;
                                            _vUpdateButtonInteractable = true;
                                            updateLauncherButtonText.text = "下载";
                                            _vUpdateButtonKey = "Settings/launcherUpdater_Download";
                                            updateLauncherHintText.text = "检测到新版Launcher，点击下载";
                                            _vHintTextKey = "Settings/launcherUpdater_DownloadHint";
                                            _currentDownloadProgress = 0;
                                        });
                                    LauncherNormalLogic();
                                },
                                null, 
                                null, 
                                null, 
                                null, 
                                null, 
                                false, 
                                null, 
                                null, 
                                null, 
                                null, 
                                null, 
                                MessageBox.Buttons.Button1, 
                                MessageBox.InAnimationTypes.Popup, 
                                null, 
                                null, 
                                MessageBox.OutAnimationTypes.None, 
                                null, 
                                MessageBox.MessageLayout.Horizontal, 
                                MessageBox.MultipleCallBehaviours.ShowNewInstance, 
                                MessageBox.DragTypes.TitleOnly, 
                                0);
                        }
                        else
                        {
                            Dispatch(
                                () =>
                                {
                                    _updateButtonFunction = LauncherUpdateButtonFunction.Download;
                                    updateLauncherButton.interactable = true;
                                    _vUpdateButtonInteractable = true;
                                    updateLauncherButtonText.text = "下载";
                                    _vUpdateButtonKey = "Settings/launcherUpdater_Download";
                                    updateLauncherHintText.text = "检测到新版Launcher，点击下载";
                                    _vHintTextKey = "Settings/launcherUpdater_DownloadHint";
                                    _currentDownloadProgress = 0;
                                });
                            LauncherNormalLogic();
                        }
                        break;
                    // Build updates never prompt: the Download button is offered and the launcher
                    // continues starting.
                    case UpdateType.Build: //No need to confirm
                        Dispatch(
                            () =>
                            {
                                _updateButtonFunction = LauncherUpdateButtonFunction.Download;
                                updateLauncherButton.interactable = true;
                                _vUpdateButtonInteractable = true;
                                updateLauncherButtonText.text = "下载";
                                _vUpdateButtonKey = "Settings/launcherUpdater_Download";
                                updateLauncherHintText.text = "检测到新版Launcher，点击下载";
                                _vHintTextKey = "Settings/launcherUpdater_DownloadHint";
                                // Zero lies inside 0..1, so Update shows an empty bar reading
                                // 0.00% until a download reports progress.
                                _currentDownloadProgress = 0;
                            });
                        LauncherNormalLogic();
                        break;
                    default:
                        // Reached only by a value outside the four declared UpdateType members.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        else
        {
            // Remote not being newer covers a failed lookup (remote 0.0.0), a local build ahead of
            // remote, and equal versions. The launcher continues normally in all three; only the
            // hint differs.
            if (localVersion > remoteVersion)
            {
                Debug.LogWarning($"Local version is newer than remote version, this should not happen");
            }
            LauncherNormalLogic();
            Dispatch(
                () =>
                {
                    _updateButtonFunction = LauncherUpdateButtonFunction.CheckUpdate;
                    updateLauncherButton.interactable = true;
                    _vUpdateButtonInteractable = true;
                    
                    // 0.0.0 is the fallback GetRemoteLauncherVersion uses, so here it marks a
                    // remote check that found nothing.
                    if (remoteVersion.ToString() == "0.0.0")
                    {
                        updateLauncherHintText.text = "Launcher版本号获取失败";
                        _vHintTextKey = "Settings/launcherUpdater_FailedToGetRemoteVersion";
                    }
                    else if (localVersion > remoteVersion)
                    {
                        updateLauncherHintText.text = "Launcher本地版本高于远端版本";
                        _vHintTextKey = "Settings/launcherUpdater_RemoteVersionLowerThanLocal";
                    }
                    else
                    {
                        updateLauncherHintText.text = "Launcher已是最新版本";
                        _vHintTextKey = "Settings/launcherUpdater_AlreadyLatestVersion";
                    }
                    updateLauncherButtonText.text = "再次检查";
                    _vUpdateButtonKey = "Settings/launcherUpdater_CheckUpdate";
                });
        }
    }

    /// <summary>
    /// Resolves _remoteVersionEntry in one of four ways. Tag mode takes the wanted version from the
    /// info server, while the other mode takes the index's latest entry. The entry itself comes
    /// either from a per-version JSON file or straight from the index. Exceptions are logged; a
    /// null result becomes a 0.0.0 entry, so callers always see a non-null entry.
    /// </summary>
    async Task GetRemoteLauncherVersion()
    {
        try
        {
	        if (useTagControlledVersioning)
	        {
                // Supplies launcher_version, the version to install in tag mode; the index's own
                // latest entry is not consulted.
                var infoServerSettings = await InfoServer.GetAsync();

                if (getVersionMetadataFromSeparateJson)
                {
                    Debug.Log("Checking remote launcher version from URL: \"" + new Uri(RemoteRootUrl).Append(GetVersionEntryJsonFileName(infoServerSettings.launcher_version)) + "\"...");
                    using HttpClient httpClient = new HttpClient();
                    var url = new Uri(RemoteRootUrl).Append(GetVersionEntryJsonFileName(infoServerSettings.launcher_version));
                    _remoteVersionEntry = JsonUtility.FromJson<VersionEntry>(await httpClient.GetStringAsync(url));
                }
                else
                {
                    Debug.Log("Checking remote launcher version from URL: \"" + VersionIndexUrl + "\"...");
                    using HttpClient httpClient = new HttpClient();
                    var versionIndex =
                        JsonUtility.FromJson<VersionIndex>(await httpClient.GetStringAsync(VersionIndexUrl));
                    // GetVersion can return null when the index lacks that version; the null check
                    // after the try covers it with the 0.0.0 fallback.
                    _remoteVersionEntry = versionIndex.GetVersion(infoServerSettings.launcher_version);
        
                    if (_remoteVersionEntry == null)
                    {
                        Debug.LogError("Failed to get launcher version from URL: \"" + VersionIndexUrl +
                                       "\" Error: Cannot find latest version in version index");
                    }
                }

            }
	        else
            {
                Debug.Log("Checking remote launcher version from URL: \"" + VersionIndexUrl + "\"...");

                using HttpClient httpClient = new HttpClient();
                var versionIndex =
                    JsonUtility.FromJson<VersionIndex>(await httpClient.GetStringAsync(VersionIndexUrl));
                if (getVersionMetadataFromSeparateJson)
                {
                    Debug.Log("Checking remote launcher version from URL: \"" +
                      new Uri(RemoteRootUrl).Append(GetVersionEntryJsonFileName(versionIndex.GetLatestVersion().version)) + "\"...");
                    using HttpClient httpClient1 = new HttpClient();
                    var url = new Uri(RemoteRootUrl).Append(GetVersionEntryJsonFileName(versionIndex.GetLatestVersion().version));
                    _remoteVersionEntry = JsonUtility.FromJson<VersionEntry>(await httpClient1.GetStringAsync(url));
                }
                else
                {
                    _remoteVersionEntry = versionIndex.GetLatestVersion();
                }
                if (_remoteVersionEntry == null)
                {
                    Debug.LogError("Failed to get launcher version from URL: \"" + VersionIndexUrl +
                                   "\" Error: Cannot find latest version in version index");
                }
		    }
        }
        catch (Exception e)
        {
            // After an exception the entry keeps whatever it held before, which on the first check
            // is the initial 0.0.0 entry.
            Debug.LogError("Failed to get launcher version from URL: \"" + VersionIndexUrl + "\" Error: " + e.Message);
        }

        if (_remoteVersionEntry == null)
        {
            Debug.LogError("Failed to get launcher version from URL: \"" + VersionIndexUrl +
                           "\" Error: Cannot find version " + LauncherManager.Instance.CurrentInfoServerSettings?.launcher_version + " in version index, using 0.0.0 as remote version");
            _remoteVersionEntry = new VersionEntry() { version = "0.0.0" };
        }

        Debug.Log("Remote launcher version check done, result: " + _remoteVersionEntry.version);
        // This method runs on a thread-pool thread through Task.Run, so the Text update goes
        // through the dispatcher.
        Dispatch(() =>
        {
            remoteVersionText.text = _remoteVersionEntry.version;
        });
    }

    /// <summary>
    /// LauncherManager's value and the UI text are touched only on the main thread: the work is
    /// dispatched, and the TaskCompletionSource lets this task finish only after Update has run it.
    /// Awaiting it blocks no thread.
    /// </summary>
    async Task GetLocalLauncherVersion()
    {
        Debug.Log("Checking local launcher version...");

        var localVersionRead = new TaskCompletionSource<bool>();
        Dispatch(
            () =>
            {
                _localVersion = LauncherManager.Instance.LocalLauncherVersion;
                localVersionText.text = _localVersion;
                Debug.Log("Local ver: " + _localVersion);
                localVersionRead.SetResult(true);
            });
        await localVersionRead.Task;
    }

    /// <summary>
    /// Reports 0.0.0 unless cached_version.info exists and names an archive present in the cache
    /// folder. When validation is on, the archive's SHA-256 must also match the recorded hash; a
    /// mismatch deletes the archive. Read or parse errors are logged and leave 0.0.0.
    /// </summary>
    async Task GetCachedLauncherVersion()
    {
        Debug.Log("Checking cached launcher version...");
        // Reset first, so a result from an earlier check cannot outlive a failed read.
        _cachedVersion = "0.0.0";
        Dispatch(() => { cachedVersionText.text = _cachedVersion; });
        if (File.Exists(CacheVersionInfoFilePath))
        {
            var versionInfoJson = await File.ReadAllTextAsync(CacheVersionInfoFilePath);
            try
            {
                var metadata = JsonUtility.FromJson<VersionIndex>(versionInfoJson);
                var remoteVersion = metadata.GetLatestVersion();
                // The info file is a VersionIndex holding the single entry that
                // OnDownloadFileCompleted writes, so its latest entry is the cached version.
                _cachedVersionArchivePath = Path.Combine(CacheRootPath, remoteVersion.fileName);
                if (File.Exists(_cachedVersionArchivePath))
                {
                    Debug.Log("Cached version archive exists for " + remoteVersion.version);
                    if (validateCachedArchiveHash)
                    {
                        Debug.Log("Validating cached version archive hash...");
                        var archiveHash = LauncherUtilities.GetSha256HashForFile(_cachedVersionArchivePath);
                        if (archiveHash == remoteVersion.hash)
                        {
                            Debug.Log("Cached version archive hash matches, using cached version");
                            _cachedVersion = metadata.GetLatestVersion().version;
                            Dispatch(() => { cachedVersionText.text = _cachedVersion; });
                        }
                        else
                        {
                            Debug.LogWarning("Found cache file but hash does not match, deleting cache file");
                            File.Delete(_cachedVersionArchivePath);
                        }
                    }
                    else
                    {
                        _cachedVersion = metadata.GetLatestVersion().version;
                        Dispatch(() => { cachedVersionText.text = _cachedVersion; });
                    }
                }
                else
                {
                    Debug.Log("Cached version archive does not exist for " + remoteVersion.version);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Could not read cached version info, error: " + e.Message);
            }
        }
        else
        {
            Debug.Log("Cached version info does not exist");
        }
    }

	/// <summary>
	/// Builds a new downloader on each call and saves to the cache folder under the URL's last path
	/// segment. That segment equals the entry's fileName when fileName is a plain file name, and
	/// OnDownloadFileCompleted and LaunchPreLauncher rely on that name. Progress and completion
	/// arrive through the three event handlers.
	/// </summary>
	async void DownloadLauncherArchive(string url)
    {
        Debug.Log("Downloading launcher archive from URL: " + url);
        // Update uses this flag to decide whether registered controls show their progress bars.
        _isDownloading = true;
        var downloaderConfig = new Downloader.DownloadConfiguration()
        {
            ChunkCount = downloadChunkCount,
            ParallelDownload = parallelDownload,
        };
        _launcherDownloader = new Downloader.DownloadService(downloaderConfig);
        _launcherDownloader.DownloadStarted += OnDownloadStarted;
        _launcherDownloader.DownloadProgressChanged += OnDownloadProgressChanged;
        _launcherDownloader.DownloadFileCompleted += OnDownloadFileCompleted;
        var filename = Path.GetFileName(url);
        var archivePath = Path.Combine(CacheRootPath, filename);
        Debug.Log("xPath: " + archivePath);
        Debug.Log("Starting download...===Time: " + DateTime.Now.ToString());
        await _launcherDownloader.DownloadFileTaskAsync(url, archivePath);
        Debug.Log("Download completed...===Time: " + DateTime.Now.ToString());
    }

    /// <summary>
    /// This hands off to the updater. The _prelauncherLaunched flag makes sure it runs at most once
    /// per session, even when the button and a Major cached update both reach it; a start that
    /// fails clears it again.
    /// </summary>
    void LaunchPreLauncher()
    {
        if (_prelauncherLaunched)
            return;
        LauncherManager.Instance.OnLaunchPreLauncher();
        Debug.Log("Launching prelauncher and quitting launcher...");
        _prelauncherLaunched = true;
        quittingUI.SetActive(true);
        Debug.Log("Copying prelauncher to the staging folder...");
        // The updater is copied out of the install folder and started from the staging copy, with
        // its working directory there as well.
        Directory.CreateDirectory(StagingPreLauncherRootPath);
        LauncherUtilities.CopyDirectory(BundledPreLauncherDirectoryPath, StagingPreLauncherRootPath);
        Debug.Log("Copied prelauncher to the staging folder, launching prelauncher...");
        var stringBuilder = new StringBuilder();
        stringBuilder.Append("-pid:" + Process.GetCurrentProcess().Id + " ");
        stringBuilder.Append("-isUnityEditor:" + Application.isEditor + " ");
        stringBuilder.Append($"-launcherRoot:\"{LauncherRoot}\" ");
        stringBuilder.Append("-launcherExeName:" + LauncherExeName + " ");
        // Points at the current remote entry's archive in the cache, which is in place on the
        // RestartToUpdate and cached-Major paths that reach this method.
        stringBuilder.Append($"-archivePath:\"{Path.Combine(CacheRootPath, _remoteVersionEntry.fileName)}\" ");
        stringBuilder.Append($"-lang:\"{LauncherManager.Instance.CurrentPreferences.launcherApplicationLanguage}\" ");
        // The launcher's own command line is forwarded after the named arguments, each quoted.
        // GetCommandLineArgs includes the executable path as its first element, which is left out.
        foreach (var commandLineArg in Environment.GetCommandLineArgs().Skip(1))
        {
            stringBuilder.Append($"\"{commandLineArg}\" ");
        }

        var args = stringBuilder.ToString();

        var preLauncherPath = Path.Combine(StagingPreLauncherRootPath, PreLauncherExeName);
        Debug.Log("Launching prelauncher with arguments: " + args);
        // Create a new ProcessStartInfo object
        ProcessStartInfo startInfo = new ProcessStartInfo();
        startInfo.FileName = preLauncherPath;
        startInfo.Arguments = args;
        startInfo.WorkingDirectory = StagingPreLauncherRootPath;
        startInfo.Verb = "runas";
        // In the editor no process starts. The quitting UI is hidden again, but
        // _prelauncherLaunched stays set, so later calls in the same session return early.
        if (Application.isEditor)
        {
            Debug.Log($"Running in editor, skipping prelauncher launch. Process info: {startInfo.FileName} {startInfo.Arguments} {startInfo.WorkingDirectory} {startInfo.Verb}");
            quittingUI.SetActive(false);
            return;
        }
        // Create and start the process
        try
        {
            Process.Start(startInfo);
        }
        catch (Exception ex)
        {
            // Declining the elevation prompt throws here; the launcher stays open and can try again.
            Debug.LogError("Could not launch prelauncher, error: " + ex.Message);
            _prelauncherLaunched = false;
            quittingUI.SetActive(false);
            return;
        }
        Debug.Log("Launched prelauncher, quitting launcher...");
    }

    /// <summary>
    /// Success and failure both end in a dispatched UI update. On success a one-entry VersionIndex
    /// is written, then HandleCachedLatestVersion runs on the main thread: it launches the updater
    /// for Major and offers Restart for Minor or Build.
    /// </summary>
    void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
    {
        Debug.Log("Download completed");
        // Set before validation, so the bar can briefly read 100%; the failure path dispatches a
        // reset to 0.
        _currentDownloadProgress = 1;
        _isDownloading = false;
        var downloadedArchivePath = Path.Combine(CacheRootPath, _remoteVersionEntry.fileName);
        // On a failed or cancelled download, or a failed hash check, the file is removed and the
        // button goes back to Download, so the user can try again. The cache info file is not
        // written in that case.
        if (e.Error != null || e.Cancelled || !IsDownloadedArchiveValid(downloadedArchivePath))
        {
            Debug.LogError("Downloaded archive hash does not match version metadata, deleting downloaded file");
            try
            {
                if (File.Exists(downloadedArchivePath))
                    File.Delete(downloadedArchivePath);
            }
            catch (Exception ex)
            {
                Debug.LogError("Could not delete downloaded archive, error: " + ex.Message);
            }
            Dispatch(
                () =>
                {
                    _updateButtonFunction = LauncherUpdateButtonFunction.Download;
                    updateLauncherButton.interactable = true;
                    _vUpdateButtonInteractable = true;
                    updateLauncherButtonText.text = "下载";
                    _vUpdateButtonKey = "Settings/launcherUpdater_Download";
                    updateLauncherHintText.text = "检测到新版Launcher，点击下载";
                    _vHintTextKey = "Settings/launcherUpdater_DownloadHint";
                    _currentDownloadProgress = 0;
                });
            return;
        }
        // Write the downloaded version entry (including its archive hash) to cached_version.info
        VersionIndex cacheIndex = new VersionIndex()
        {
            versions = new List<VersionEntry>() { _remoteVersionEntry }
        };
        var archiveJson = JsonUtility.ToJson(cacheIndex, true);
        var infoPath = CacheVersionInfoFilePath;
        File.WriteAllText(infoPath, archiveJson);
        Debug.Log("Wrote cached version info to " + infoPath);
        Dispatch(() =>
        {
            HandleCachedLatestVersion();
        });
    }

    /// <summary>
    /// With validation off, any finished download passes, even one whose file is absent. Otherwise
    /// the file must exist and its hash string must equal the entry's hash by ordinal comparison,
    /// so any difference in letter case fails. Hashing errors count as invalid.
    /// </summary>
    bool IsDownloadedArchiveValid(string archivePath)
    {
        if (!validateCachedArchiveHash)
            return true;
        try
        {
            return File.Exists(archivePath) && LauncherUtilities.GetSha256HashForFile(archivePath) == _remoteVersionEntry.hash;
        }
        catch (Exception ex)
        {
            Debug.LogError("Could not compute downloaded archive hash, error: " + ex.Message);
            return false;
        }
    }

    void OnDownloadProgressChanged(object sender, Downloader.DownloadProgressChangedEventArgs e)
    {
        // A ProgressPercentage of 42.5 becomes 0.425, which Update shows as 42.50%.
        _currentDownloadProgress = e.ProgressPercentage / 100f;
    }

    void OnDownloadStarted(object sender, Downloader.DownloadStartedEventArgs e)
    {
        Debug.Log("Download started: " + e.FileName);
        _currentDownloadProgress = 0;
    }

    // Returns true if prelauncher launched, false otherwise
    bool HandleCachedLatestVersion()
    {
        switch (_updateType)
        {
            case UpdateType.None:
                break;
            case UpdateType.Major:
                ModalUpdatePanel.Instance.Show();
                updateLauncherButton.interactable = false;
                _vUpdateButtonInteractable = false;
                updateLauncherHintText.text = "新版本下载完成，重启中...";
                _vHintTextKey = "Settings/launcherUpdater_Restarting";
                LaunchPreLauncher();
                return true;
            case UpdateType.Minor:
            case UpdateType.Build:
                _updateButtonFunction = LauncherUpdateButtonFunction.RestartToUpdate;
                updateLauncherButton.interactable = true;
                _vUpdateButtonInteractable = true;
                updateLauncherButtonText.text = "重启";
                _vUpdateButtonKey = "Settings/launcherUpdater_Restart";
                updateLauncherHintText.text = "新版本下载完成，点击重新启动Launcher...";
                _vHintTextKey = "Settings/launcherUpdater_DownloadedPressToRestart";
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return false;
    }
    
    /// <summary>
    /// Notifies LauncherManager once that the launcher version is settled. Later calls return at
    /// the guard, so the several branches in CompareVersions that call it are harmless.
    /// </summary>
    void LauncherNormalLogic()
    {
        if (_isNormalLogicRunning)
            return;
        Debug.Log("Normal logic running...");
        SetStatusText("Launcher normal logic running...");
        LauncherManager.Instance.OnLauncherVersionConfirmed();
        _isNormalLogicRunning = true;
    }

    void QuitApplication()
    {
        Application.Quit();
    }

    /// <summary>
    /// A duplicate registration is ignored, so a button never gets two listeners. Unregister
    /// removes the listener only from a control that was registered.
    /// </summary>
    public void RegisterVersionUpdaterControl(VersionUpdaterControl control)
    {
        if (!_uiControls.Contains(control))
        {
            _uiControls.Add(control);
            control.updateButton.onClick.AddListener(OnButtonUpdateLauncher);
        }
    }
    public void UnregisterVersionUpdaterControl(VersionUpdaterControl control)
    {
        if (_uiControls.Contains(control))
        {
            _uiControls.Remove(control);
            control.updateButton.onClick.RemoveListener(OnButtonUpdateLauncher);
        }
    }

    /// <summary>
    /// OnGUI can run several times per frame; each call copies LauncherManager's current tag to the
    /// label.
    /// </summary>
    void OnGUI()
    {
        tagText.text = LauncherManager.Instance.CurrentTag;
    }

    /// <summary>
    /// Each frame this copies the mirrored state to the controls, shows at most one queued status
    /// text, draws progress, and runs at most one dispatched action. A burst of dispatched actions
    /// therefore takes several frames, in enqueue order.
    /// </summary>
    void Update()
    {
        for (int i = 0; i < _uiControls.Count; i++)
        {
            _uiControls[i].SetProgressbarVisible(_isDownloading);
            _uiControls[i].SetUpdateButtonLabel(_vUpdateButtonKey);
            _uiControls[i].SetHintText(_vHintTextKey);
            _uiControls[i].SetUpdateButtonInteractable(_vUpdateButtonInteractable);
        }

        if (_statusDispatcherQueue.Count > 0)
        {
            var text = _statusDispatcherQueue.Dequeue();
            statusText.text = text;
            for (var i = 0; i < _uiControls.Count; i++)
            {
                // The status text overrides the hint key set earlier in this frame for every
                // control.
                _uiControls[i].SetHintText(text);
            }
        }

        // Inside 0..1 the bar and percentage show the value; outside it, for example -1 before any
        // download, both are cleared.
        if (_currentDownloadProgress >= 0 && _currentDownloadProgress <= 1)
        {
            downloadLauncherProgressbar.fillAmount = _currentDownloadProgress;
            downloadLauncherPercentageText.text = (_currentDownloadProgress * 100).ToString("0.00") + "%";
            for (int i = 0; i < _uiControls.Count; i++)
            {
                _uiControls[i].SetProgressbarValue(_currentDownloadProgress);
                _uiControls[i].SetProgressText((_currentDownloadProgress * 100).ToString("0.00") + "%");
            }
        }
        else
        {
            downloadLauncherProgressbar.fillAmount = 0;
            downloadLauncherPercentageText.text = "";
            for (int i = 0; i < _uiControls.Count; i++)
            {
                _uiControls[i].SetProgressbarValue(0f);
                _uiControls[i].SetProgressText("");
            }
        }

        if (_actionDispatcherQueue.Count > 0)
        {
            lock (_actionDispatcherQueue)
            {
                if (_actionDispatcherQueue.Count > 0)
                {
                    if (_actionDispatcherQueue.TryDequeue(out var action))
                        action.Invoke();
                    else
                        Debug.LogError("Failed to dequeue action");
                }
            }
        }
    }

    /// <summary>
    /// Null, empty or repeated texts are ignored. Only a change is queued, and Update shows it on a
    /// later frame.
    /// </summary>
    public void SetStatusText(string text)
    {
        if (!string.IsNullOrEmpty(text) && _lastStatus != text)
        {
            _statusDispatcherQueue.Enqueue(text);
            _lastStatus = text;
        }
    }

    /// <summary>
    /// Shared by the panel button and every registered control. It disables the button first, then
    /// acts on _updateButtonFunction.
    /// </summary>
    void OnButtonUpdateLauncher()
    {
        _isDownloading = false;
        updateLauncherButton.interactable = false;
        _vUpdateButtonInteractable = false;
        switch (_updateButtonFunction)
        {

            case LauncherUpdateButtonFunction.CheckUpdate:
                // Cancels the pending start-up Invoke, so the comparison does not also run a
                // second time from the schedule.
                CancelInvoke(nameof(CompareVersions));
                CompareVersions();
                break;

            case LauncherUpdateButtonFunction.Download:
                // Set here as well as inside DownloadLauncherArchive, so the control progress bars
                // appear as soon as the click is handled.
                _isDownloading = true;
                updateLauncherHintText.text = "正在下载更新...";
                _vHintTextKey = "Settings/launcherUpdater_DownloadingUpdate";
                var remoteVersionUrl = new Uri(RemoteRootUrl).Append(_remoteVersionEntry.fileName).ToString();
                Task.Run(() => DownloadLauncherArchive(remoteVersionUrl));
                break;
            case LauncherUpdateButtonFunction.RestartToUpdate:
                LaunchPreLauncher();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    void OnDestroy()
    {
        // Cancels a download still running when the component is destroyed; a downloader exists
        // only after a download has started.
        if (_launcherDownloader is { })
        {
            Debug.Log("Cancel download result: " + _launcherDownloader.CancelTaskAsync());
        }
    }

    void ResetLocalVersion()
    {
    }

    public void ShowDebugPanel()
    {
        debugPanel.SetActive(true);
    }

    public void HideDebugPanel()
    {
        debugPanel.SetActive(false);
    }

    public void ResetDeclinedVersion()
    {
        // Deletes the key without calling PlayerPrefs.Save, so the deletion reaches disk only when
        // Unity next saves prefs.
        PlayerPrefs.DeleteKey(PrefKeyDeclinedUpdateVersion);
    }

    public void ClearStagingDir()
    {
        // Covers the whole staging root, which holds both the updater copy and the Cache folder
        // with cached_version.info.
        LauncherUtilities.DeleteAllFilesInFolder(StagingRoot);
        Debug.Log("Cleared Staging Dir");
    }

    public void OnDebugBtn_RevealStagingDir()
    {
        Application.OpenURL(StagingRoot);
    }

    public void OnDebugBtn_ClearStagingArea()
    {
        ClearStagingDir();
    }

    public void OnDebugBtn_CallCompareVersions()
    {
        CompareVersions();
    }

    public void OnDebugBtn_ResetLauncherProgressionRecord()
    {
        LauncherManager.Instance.DebugResetProgressionRecord();
    }

    /// <summary>
    /// Compares components from most significant down, and the first lower local component decides.
    /// Local 1.9.9 against remote 2.0.0 is Major even though local Minor and Build are higher.
    /// </summary>
    private UpdateType CheckUpdateType(Version localVersion, Version remoteVersion)
    {
        if (localVersion >= remoteVersion)
            return UpdateType.None;
        if (localVersion.Major < remoteVersion.Major)
            return UpdateType.Major;
        if (localVersion.Minor < remoteVersion.Minor)
            return UpdateType.Minor;
        if (localVersion.Build < remoteVersion.Build)
            return UpdateType.Build;
        return UpdateType.None;
    }

    string CacheRootPath => Path.Combine(StagingRoot, CacheDirectoryName);

    string CacheVersionInfoFilePath => Path.Combine(CacheRootPath, CacheVersionInfoFileName);

    string VersionIndexUrl => string.IsNullOrWhiteSpace(RemoteRootUrl) ? string.Empty : new Uri(RemoteRootUrl).Append(LauncherRemoteVersionIndexFileName).ToString();

    /// <summary>
    /// In tag mode, a missing LauncherManager, missing settings or a blank launcher_root_url yields
    /// an empty string. Otherwise nonTagControlledRemoteRootUrl must be an absolute URI, since the
    /// Uri constructor throws on null or relative input.
    /// </summary>
    string RemoteRootUrl
    {
        get
        {
	        if (useTagControlledVersioning)
	        {
                if (LauncherManager.Instance == null || LauncherManager.Instance.CurrentInfoServerSettings == null || string.IsNullOrWhiteSpace(LauncherManager.Instance.CurrentInfoServerSettings.launcher_root_url))
                {
                    return string.Empty;
                }
                return new Uri(LauncherManager.Instance.CurrentInfoServerSettings.launcher_root_url).ToString();
            }
            return new Uri(nonTagControlledRemoteRootUrl).ToString();
        }
    }

    /// <summary>
    /// In a built player Application.dataPath is the data folder beside the executable, so its
    /// parent is the install root that holds the bundled PreLauncher folder.
    /// </summary>
    public static string BundledPreLauncherExecutablePath => Path.Combine(Directory.GetParent(Application.dataPath)!.FullName, PreLauncherDirectoryName, PreLauncherExeName);

    public static string BundledPreLauncherDirectoryPath => Path.Combine(Directory.GetParent(Application.dataPath)!.FullName, PreLauncherDirectoryName);

    public static string LauncherRoot => Path.GetDirectoryName(Application.dataPath);

    /// <summary>
    /// Derives the executable name from productName plus .exe; it is passed to the updater and
    /// combined with LauncherRoot.
    /// </summary>
    public static string LauncherExeName => Application.productName + ".exe";

    public static string LauncherExecutablePath => Path.Combine(LauncherRoot, LauncherExeName);

    /// <summary>
    /// Reads the file version resource of the bundled updater executable, or returns N/A when that
    /// file is absent.
    /// </summary>
    public static string GetBundledPreLauncherFileVersion()
    {
        if (File.Exists(BundledPreLauncherExecutablePath))
        {
            return FileVersionInfo.GetVersionInfo(BundledPreLauncherExecutablePath).FileVersion;
        }
        return "N/A";
    }
}
