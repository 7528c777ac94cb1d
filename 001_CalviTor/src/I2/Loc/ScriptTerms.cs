/*
 * Holds localization term keys as compile-time string constants, grouped into two nested static
 * classes whose names match the key prefixes. Each value is the nested class name, a slash, and
 * then the constant's own name, so Settings.prefTextLanguage is "Settings/prefTextLanguage".
 * Referencing these constants instead of literals turns a misspelled key into a compile error.
 * Because they are const, the C# compiler copies each string into the code that uses it, so
 * changing a value means recompiling every assembly that references it.
 */
namespace I2.Loc
{
    /// <summary>
    /// A static holder only, never instantiated; the nested classes split keys by the text before
    /// the slash.
    /// </summary>
    public static class ScriptTerms
    {
        /// <summary>
        /// Every key here starts with "Settings/". I2 Localization treats the text before the last
        /// slash as a term's category, so all of these terms land in one Settings category in the
        /// language source.
        /// </summary>
        public static class Settings
        {
            /// <summary>
            /// Keys are found by their string value, not their position, so the order inside this
            /// class has no effect on lookup and new keys can go anywhere.
            /// </summary>
            public const string hintAdditionalParams = @"Settings/hintAdditionalParams";
            public const string hintVerifyGameFiles = @"Settings/hintVerifyGameFiles";
            public const string infoCopyright = @"Settings/infoCopyright";
            public const string infoPrivacyPolicy = @"Settings/infoPrivacyPolicy";
            public const string infoTermsOfServices = @"Settings/infoTermsOfServices";
            /// <summary>
            /// A launcherUpdater_ key placed among the info keys; its placement is cosmetic, and
            /// its category still comes only from the "Settings/" prefix.
            /// </summary>
            public const string launcherUpdater_CheckUpdate = @"Settings/launcherUpdater_CheckUpdate";
            public const string infoThirdPartyLicense = @"Settings/infoThirdPartyLicense";
            /// <summary>
            /// The mainCategory keys here and the later subCategory keys follow the same
            /// name-equals-value rule as every other constant.
            /// </summary>
            public const string mainCategoryAbout = @"Settings/mainCategoryAbout";
            public const string mainCategoryGame = @"Settings/mainCategoryGame";
            public const string mainCategoryGeneral = @"Settings/mainCategoryGeneral";
            public const string operationChange = @"Settings/operationChange";
            public const string operationReset = @"Settings/operationReset";
            public const string operationVerifyGameFiles = @"Settings/operationVerifyGameFiles";
            /// <summary>
            /// Where a pref key carries an underscore suffix, as in
            /// prefDownloadSpeedLimit_Unlimited, the part before the underscore matches another
            /// pref key in this class, which pairs a setting name with its option labels.
            /// </summary>
            public const string prefAdditionalParams = @"Settings/prefAdditionalParams";
            public const string prefDownloadSpeedLimit = @"Settings/prefDownloadSpeedLimit";
            public const string prefGameInstallationPath = @"Settings/prefGameInstallationPath";
            /// <summary>
            /// This option label's parent is prefDownloadSpeedLimit; the underscore is part of the
            /// term name, because only the slash separates the category.
            /// </summary>
            public const string prefDownloadSpeedLimit_Unlimited = @"Settings/prefDownloadSpeedLimit_Unlimited";
            public const string prefLaunchAtSystemStartup = @"Settings/prefLaunchAtSystemStartup";
            /// <summary>
            /// A parent key followed by its two option labels, _Exit and _Minimize, each a separate
            /// term with its own translation.
            /// </summary>
            public const string prefLauncherCloseButtonBehavior = @"Settings/prefLauncherCloseButtonBehavior";
            public const string prefLauncherCloseButtonBehavior_Exit = @"Settings/prefLauncherCloseButtonBehavior_Exit";
            public const string prefLauncherCloseButtonBehavior_Minimize = @"Settings/prefLauncherCloseButtonBehavior_Minimize";
            public const string prefLauncherLanguage = @"Settings/prefLauncherLanguage";
            /// <summary>
            /// A parent key followed by three option labels, _Exit, _KeepOpen and _Minimize; adding
            /// an option means adding another constant whose value matches its name.
            /// </summary>
            public const string prefOnGameLaunchBehavior = @"Settings/prefOnGameLaunchBehavior";
            public const string prefOnGameLaunchBehavior_Exit = @"Settings/prefOnGameLaunchBehavior_Exit";
            public const string prefOnGameLaunchBehavior_KeepOpen = @"Settings/prefOnGameLaunchBehavior_KeepOpen";
            public const string prefOnGameLaunchBehavior_Minimize = @"Settings/prefOnGameLaunchBehavior_Minimize";
            public const string prefTextLanguage = @"Settings/prefTextLanguage";
            public const string prefVoiceLanguage = @"Settings/prefVoiceLanguage";
            /// <summary>
            /// The subCategory keys use the same suffix pairing as pref: subCategoryVersionInfo is
            /// the parent of the _LauncherVersion and _PrelauncherVersion labels.
            /// </summary>
            public const string subCategoryVersionInfo = @"Settings/subCategoryVersionInfo";
            public const string subCategoryVersionInfo_LauncherVersion = @"Settings/subCategoryVersionInfo_LauncherVersion";
            public const string subCategoryVersionInfo_PrelauncherVersion = @"Settings/subCategoryVersionInfo_PrelauncherVersion";
            public const string alertSettingsSaved = @"Settings/alertSettingsSaved";
            /// <summary>
            /// Unlike the pref and subCategory suffixes, these launcherUpdater_ keys share a name
            /// prefix, but no key named launcherUpdater exists here to act as their parent.
            /// </summary>
            public const string launcherUpdater_CheckingUpdate = @"Settings/launcherUpdater_CheckingUpdate";
            public const string launcherUpdater_DownloadingUpdate = @"Settings/launcherUpdater_DownloadingUpdate";
            public const string launcherUpdater_Download = @"Settings/launcherUpdater_Download";
            public const string launcherUpdater_AlreadyLatestVersion = @"Settings/launcherUpdater_AlreadyLatestVersion";
            public const string launcherUpdater_DownloadHint = @"Settings/launcherUpdater_DownloadHint";
            public const string launcherUpdater_Restarting = @"Settings/launcherUpdater_Restarting";
            public const string launcherUpdater_DownloadedPressToRestart = @"Settings/launcherUpdater_DownloadedPressToRestart";
            public const string launcherUpdater_Restart = @"Settings/launcherUpdater_Restart";
            /// <summary>
            /// A lone pref key with no suffixed options, unlike the grouped pref keys above.
            /// </summary>
            public const string prefMinimizeToTray = @"Settings/prefMinimizeToTray";
            public const string operationChangeLanguage = @"Settings/operationChangeLanguage";
            public const string operationOpenGameFiles = @"Settings/operationOpenGameFiles";
            /// <summary>
            /// Two more launcherUpdater_ keys sit at the end of the class; like the rest, each
            /// value repeats the constant name letter for letter after "Settings/".
            /// </summary>
            public const string launcherUpdater_FailedToGetRemoteVersion = @"Settings/launcherUpdater_FailedToGetRemoteVersion";
            public const string launcherUpdater_RemoteVersionLowerThanLocal = @"Settings/launcherUpdater_RemoteVersionLowerThanLocal";
        }
        /// <summary>
        /// Keys prefixed "Updater/", forming the second category. Names mix PascalCase forms
        /// (Update…, Collecting…) with lowercase-led ones (text…, tip…, alert…, status…, info…),
        /// and each value copies the constant name's exact casing.
        /// </summary>
        public static class Updater
        {
            /// <summary>
            /// Update* keys. Renaming a constant here without also renaming the term in the
            /// language source leaves the key pointing at a term that no longer exists.
            /// </summary>
            public const string UpdateDecompressingArchive = @"Updater/UpdateDecompressingArchive";
            public const string LogsFileNotWritable = @"Updater/LogsFileNotWritable";
            public const string NotAvailableNetwork = @"Updater/NotAvailableNetwork";
            public const string NotAvailableServers = @"Updater/NotAvailableServers";
            public const string UpdateCheckedFile = @"Updater/UpdateCheckedFile";
            public const string UpdateDecompressedArchive = @"Updater/UpdateDecompressedArchive";
            public const string UpdateDownloadedArchive = @"Updater/UpdateDownloadedArchive";
            public const string UpdateDownloadingArchive = @"Updater/UpdateDownloadingArchive";
            public const string UpdateDownloadingFile = @"Updater/UpdateDownloadingFile";
            public const string UpdateFixedAttributes = @"Updater/UpdateFixedAttributes";
            public const string UpdateFixedMetadata = @"Updater/UpdateFixedMetadata";
            public const string UpdateProcessCompleted = @"Updater/UpdateProcessCompleted";
            public const string UpdateProcessFailed = @"Updater/UpdateProcessFailed";
            public const string UpdateProcessProgressing = @"Updater/UpdateProcessProgressing";
            /// <summary>
            /// Processing and Processed pairs: ChangedAttributes, Deleted, New and Updated each
            /// have both an UpdateProcessing…File key and an UpdateProcessed…File key, eight terms
            /// in all.
            /// </summary>
            public const string UpdateProcessedChangedAttributesFile = @"Updater/UpdateProcessedChangedAttributesFile";
            public const string UpdateProcessedDeletedFile = @"Updater/UpdateProcessedDeletedFile";
            public const string UpdateProcessedNewFile = @"Updater/UpdateProcessedNewFile";
            public const string UpdateProcessedUpdatedFile = @"Updater/UpdateProcessedUpdatedFile";
            public const string UpdateProcessingChangedAttributesFile = @"Updater/UpdateProcessingChangedAttributesFile";
            public const string UpdateProcessingDeletedFile = @"Updater/UpdateProcessingDeletedFile";
            public const string UpdateProcessingNewFile = @"Updater/UpdateProcessingNewFile";
            public const string UpdateProcessingUpdatedFile = @"Updater/UpdateProcessingUpdatedFile";
            public const string UpdateRepairedFile = @"Updater/UpdateRepairedFile";
            public const string UpdateRestartNeeded = @"Updater/UpdateRestartNeeded";
            public const string UpdateUnchangedFile = @"Updater/UpdateUnchangedFile";
            /// <summary>
            /// The alert and info keys start a run of lowercase-led names; the casing of the value
            /// follows the constant, not the PascalCase keys above.
            /// </summary>
            public const string alertExitLauncherConfirm = @"Updater/alertExitLauncherConfirm";
            public const string infoPendingUpdate = @"Updater/infoPendingUpdate";
            public const string infoRetrievingUrl = @"Updater/infoRetrievingUrl";
            /// <summary>
            /// text… keys are short labels; each is its own term, so a translation added for one
            /// does not cover any other.
            /// </summary>
            public const string textCancel = @"Updater/textCancel";
            public const string textContinue = @"Updater/textContinue";
            public const string textOK = @"Updater/textOK";
            public const string textStartGame = @"Updater/textStartGame";
            public const string textUpdateGame = @"Updater/textUpdateGame";
            public const string textUpdating = @"Updater/textUpdating";
            public const string localizedGameName = @"Updater/localizedGameName";
            /// <summary>
            /// tip… keys; tipUpdateProcessFailedAndRetry and UpdateProcessFailed are distinct terms
            /// despite sharing words.
            /// </summary>
            public const string tipFailedToRetrieveUrl = @"Updater/tipFailedToRetrieveUrl";
            public const string tipUpdateProcessFailedAndRetry = @"Updater/tipUpdateProcessFailedAndRetry";
            /// <summary>
            /// Collecting, Checking and Calculating keys are PascalCase again, following the same
            /// "Updater/" plus name rule.
            /// </summary>
            public const string CollectingIndexMetadata = @"Updater/CollectingIndexMetadata";
            public const string CollectingCurrentBuildInfo = @"Updater/CollectingCurrentBuildInfo";
            public const string CheckingForServerAvailability = @"Updater/CheckingForServerAvailability";
            public const string CheckingForNetworkAvailability = @"Updater/CheckingForNetworkAvailability";
            public const string CalculatingPatchesShortestPath = @"Updater/CalculatingPatchesShortestPath";
            /// <summary>
            /// The SIMPLE_ prefix is part of the term name. SIMPLE_UpdateDownloadingArchive and
            /// UpdateDownloadingArchive both exist as separate terms with separate translations.
            /// </summary>
            public const string SIMPLE_DownloadingAndUpdatingFiles = @"Updater/SIMPLE_DownloadingAndUpdatingFiles";
            public const string SIMPLE_UpdateDownloadingArchive = @"Updater/SIMPLE_UpdateDownloadingArchive";
            public const string SIMPLE_UpdateUnpackingArchive = @"Updater/SIMPLE_UpdateUnpackingArchive";
            public const string SIMPLE_PreparingUpdate = @"Updater/SIMPLE_PreparingUpdate";
            public const string tipFailedToStartGame = @"Updater/tipFailedToStartGame";
            /// <summary>
            /// A distinct term from alertExitLauncherConfirm; the ShortVersion suffix makes a
            /// different key, not a variant of the same lookup.
            /// </summary>
            public const string alertExitLauncherConfirmShortVersion = @"Updater/alertExitLauncherConfirmShortVersion";
            /// <summary>
            /// status… keys, followed by further text… labels that continue to the alert keys at
            /// the end.
            /// </summary>
            public const string statusCheckingDownloadedFiles = @"Updater/statusCheckingDownloadedFiles";
            public const string statusFetchingIndex = @"Updater/statusFetchingIndex";
            public const string statusValidatingLocalFiles = @"Updater/statusValidatingLocalFiles";
            public const string textCalculatingRemainingTime = @"Updater/textCalculatingRemainingTime";
            public const string textCheckingForUpdate = @"Updater/textCheckingForUpdate";
            public const string textPauseDownload = @"Updater/textPauseDownload";
            public const string textPaused = @"Updater/textPaused";
            public const string textPressToContinue = @"Updater/textPressToContinue";
            public const string textLaunchingShort = @"Updater/textLaunchingShort";
            public const string textGameRunning = @"Updater/textGameRunning";
            public const string textError = @"Updater/textError";
            public const string textCheckingShort = @"Updater/textCheckingShort";
            public const string textInstallGame = @"Updater/textInstallGame";
            public const string textInitializing = @"Updater/textInitializing";
            public const string textShowLauncherMainWindow = @"Updater/textShowLauncherMainWindow";
            public const string textExitLauncher = @"Updater/textExitLauncher";
            public const string textVerifyingFilesShort = @"Updater/textVerifyingFilesShort";
            /// <summary>
            /// The last two alert keys; their values repeat the constant names exactly, including
            /// the spelling in alertEpicLogginFailAndRestart.
            /// </summary>
            public const string alertEpicLoggingInWait = @"Updater/alertEpicLoggingInWait";
            public const string alertEpicLogginFailAndRestart = @"Updater/alertEpicLogginFailAndRestart";
        }
    }
}
