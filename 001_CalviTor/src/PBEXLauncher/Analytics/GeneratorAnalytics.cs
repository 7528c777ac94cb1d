/*
 * Models analytics events as immutable objects: each concrete subclass takes its values as strings
 * in its constructor, stores them in readonly fields, and copies them into a new dictionary keyed
 * by parameter name when asked. The abstract base pairs a fixed event name with that dictionary
 * and uses both to build a readable debug text. Every parameter is already a string, so the caller
 * formats any numbers, such as progress or sizes, before construction. No call order is required:
 * ConstructEventParameter can be called any number of times, and each call returns a separate
 * dictionary.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Object = System.Object;

namespace PBEXLauncher.Analytics
{


    /// <summary>
    /// Base for every reported event; a subclass supplies only the name and the parameter
    /// dictionary, and GetDebugDescription builds on both.
    /// </summary>
    public abstract class AnalyticsCustomEvent
    {
        public abstract string EventName { get; }

        /// <summary>
        /// The implementations shown build a fresh dictionary on each call, so callers may change
        /// the result without touching the event. Keys within one event must be distinct, because
        /// Dictionary.Add throws ArgumentException on a repeated key.
        /// </summary>
        public abstract Dictionary<string, Object> ConstructEventParameter();

        /// <summary>
        /// Produces one line for the name and then one line per parameter. For example, a
        /// LaunchGame event yields "EventName: LaunchGame" followed by lines such as "Tag: beta"; a
        /// null value prints as empty text after the colon.
        /// </summary>
        public string GetDebugDescription()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"EventName: {EventName}");
            // ConstructEventParameter is called again here, so the text matches what that method
            // returns to any other caller.
            foreach (var param in ConstructEventParameter())
            {
                sb.AppendLine($"{param.Key}: {param.Value}");
            }
            return sb.ToString();
        }
    }

    public class LauncherStartedEvent : AnalyticsCustomEvent
    {
        /// <summary>
        /// Even the launch count is held as a string, so the caller decides how it is formatted.
        /// </summary>
        private readonly string _launcherVersion, _gameVersion, _systemLanguage, _systemTime, _gameLaunchCount;

        /// <summary>
        /// The reported name is this literal, not the class name, so renaming the class does not
        /// change it.
        /// </summary>
        public override string EventName => "LauncherStarted";

        public LauncherStartedEvent(string launcherVersion, string gameVersion, string systemLanguage, string systemTime,
            string gameLaunchCount)
        {
            _launcherVersion = launcherVersion;
            _gameVersion = gameVersion;
            _systemLanguage = systemLanguage;
            _systemTime = systemTime;
            _gameLaunchCount = gameLaunchCount;
        }

        public override Dictionary<string, object> ConstructEventParameter()
        {
            var launcherStartedDict = new Dictionary<string, object>();
            // Keys mirror the constructor arguments one to one; a null argument is stored as a
            // null value rather than left out.
            launcherStartedDict.Add("LauncherVersion", _launcherVersion);
            launcherStartedDict.Add("GameVersion", _gameVersion);
            launcherStartedDict.Add("SystemLanguage", _systemLanguage);
            launcherStartedDict.Add("SystemTime", _systemTime);
            launcherStartedDict.Add("GameLaunchCount", _gameLaunchCount);
            return launcherStartedDict;
        }
    }
    
    public class TagRetrievedEvent : AnalyticsCustomEvent
    {
        /// <summary>
        /// This event reports its version under the key PcVersion, which differs from the
        /// TargetVersion and GameVersion keys that other events use.
        /// </summary>
        private readonly string _tag, _launcherVersion, _pcVersion, _currentChannel;

        public override string EventName => "TagRetrieved";

        public TagRetrievedEvent(string tag, string launcherVersion, string pcVersion, string currentChannel)
        {
            _tag = tag;
            _launcherVersion = launcherVersion;
            _pcVersion = pcVersion;
            _currentChannel = currentChannel;
        }

        public override Dictionary<string, object> ConstructEventParameter()
        {
            var TagRetrievedDict = new Dictionary<string, object>();
            TagRetrievedDict.Add("Tag", _tag);
            TagRetrievedDict.Add("LauncherVersion", _launcherVersion);
            TagRetrievedDict.Add("PcVersion", _pcVersion);
            TagRetrievedDict.Add("CurrentChannel", _currentChannel);
            return TagRetrievedDict;
        }
    }

    public class DownloadingCheckEvent : AnalyticsCustomEvent
    {
        /// <summary>
        /// All download figures arrive as preformatted strings, so units and precision are whatever
        /// the caller chose.
        /// </summary>
        private readonly string _downloadProgress, _totalDownloadSize, _actualDownloadedSize, _timeSinceDownloadStarted,
            _averageDownloadSpeed;

        /// <summary>
        /// Reported as DownloadReport even though the class is named DownloadingCheckEvent, so
        /// anything filtering by event name must use DownloadReport.
        /// </summary>
        public override string EventName => "DownloadReport";

        public DownloadingCheckEvent(string downloadProgress, string totalDownloadSize, string actualDownloadedSize,
            string timeSinceDownloadStarted, string averageDownloadSpeed)
        {
            _downloadProgress = downloadProgress;
            _totalDownloadSize = totalDownloadSize;
            _actualDownloadedSize = actualDownloadedSize;
            _timeSinceDownloadStarted = timeSinceDownloadStarted;
            _averageDownloadSpeed = averageDownloadSpeed;
        }

        public override Dictionary<string, object> ConstructEventParameter()
        { 
            var downloadingCheckDict = new Dictionary<string, object>();
            downloadingCheckDict.Add("DownloadProgress", _downloadProgress);
            downloadingCheckDict.Add("TotalDownloadSize", _totalDownloadSize);
            downloadingCheckDict.Add("ActualDownloadedSize", _actualDownloadedSize);
            downloadingCheckDict.Add("TimeSinceDownloadStarted", _timeSinceDownloadStarted);
            downloadingCheckDict.Add("AverageDownloadSpeed", _averageDownloadSpeed);
            return downloadingCheckDict;
        }
    }
    public class DownloadStartedEvent : AnalyticsCustomEvent
    {
        /// <summary>
        /// Captures the launcher and language choices in effect when a download begins, including
        /// the selected path.
        /// </summary>
        private readonly string _launcherVersion, _targetVersion, _tag, _selectedPath, _launcherAppLanguage,
            _selectedGameLanguage, _selectedAudioLanguage;

        public override string EventName => "DownloadStarted";

        public DownloadStartedEvent(string launcherVersion, string targetVersion, string tag, string selectedPath,
            string launcherAppLanguage, string selectedGameLanguage, string selectedAudioLanguage)
        {
            _launcherVersion = launcherVersion;
            _targetVersion = targetVersion;
            _tag = tag;
            _selectedPath = selectedPath;
            _launcherAppLanguage = launcherAppLanguage;
            _selectedGameLanguage = selectedGameLanguage;
            _selectedAudioLanguage = selectedAudioLanguage;
        }

        public override Dictionary<string, object> ConstructEventParameter()
        {   
            var downloadStartedDict = new Dictionary<string, object>();
            downloadStartedDict.Add("LauncherVersion", _launcherVersion);
            downloadStartedDict.Add("TargetVersion", _targetVersion);
            downloadStartedDict.Add("Tag", _tag);
            downloadStartedDict.Add("SelectedPath", _selectedPath);
            downloadStartedDict.Add("LauncherAppLanguage", _launcherAppLanguage);
            downloadStartedDict.Add("SelectedGameLanguage", _selectedGameLanguage);
            downloadStartedDict.Add("SelectedAudioLanguage", _selectedAudioLanguage);
            return downloadStartedDict;
        }
    }
    public class ManualQuitLauncherEvent : AnalyticsCustomEvent
    {
        /// <summary>
        /// The status and progression record are passed in as text, so the caller assembles any
        /// record of earlier steps.
        /// </summary>
        private readonly string _launcherVersion, _targetVersion, _tag, _launcherProgressionRecord, _launcherStatus,
            _currentDownloadProgress;

        public override string EventName => "ManualQuitLauncher";

        public ManualQuitLauncherEvent(string launcherVersion, string targetVersion, string tag,
            string launcherProgressionRecord, string launcherStatus, string currentDownloadProgress)
        {
            _launcherVersion = launcherVersion;
            _targetVersion = targetVersion;
            _tag = tag;
            _launcherProgressionRecord = launcherProgressionRecord;
            _launcherStatus = launcherStatus;
            _currentDownloadProgress = currentDownloadProgress;
        }

        public override Dictionary<string, object> ConstructEventParameter()
        {
            var manualQuitLauncherDict = new Dictionary<string, object>();
            manualQuitLauncherDict.Add("LauncherVersion", _launcherVersion);
            manualQuitLauncherDict.Add("TargetVersion", _targetVersion);
            manualQuitLauncherDict.Add("Tag", _tag);
            manualQuitLauncherDict.Add("LauncherProgressionRecord", _launcherProgressionRecord);
            manualQuitLauncherDict.Add("LauncherStatus", _launcherStatus);
            manualQuitLauncherDict.Add("CurrentDownloadProgress", _currentDownloadProgress);
            return manualQuitLauncherDict;
        }
    }
    
    public class LaunchGameEvent : AnalyticsCustomEvent
    {
        /// <summary>
        /// The elapsed time since launcher start arrives already converted to a string; this class
        /// does no timing of its own.
        /// </summary>
        private readonly string _launcherVersion, _targetVersion, _tag, _timeSinceLauncherStart;

        public override string EventName => "LaunchGame";

        public LaunchGameEvent(string launcherVersion, string targetVersion, string tag, string timeSinceLauncherStart)
        {
            _launcherVersion = launcherVersion;
            _targetVersion = targetVersion;
            _tag = tag;
            _timeSinceLauncherStart = timeSinceLauncherStart;
        }

        /// <summary>
        /// Object here is the alias for System.Object declared at the top, so this signature
        /// matches the base declaration.
        /// </summary>
        public override Dictionary<string, Object> ConstructEventParameter()
        {
            var launchGameDict = new Dictionary<string, object>();
            launchGameDict.Add("LauncherVersion", _launcherVersion);
            launchGameDict.Add("TargetVersion", _targetVersion);
            launchGameDict.Add("Tag", _tag);
            launchGameDict.Add("TimeSinceLauncherStart", _timeSinceLauncherStart);
            return launchGameDict;
        }
    }
}
