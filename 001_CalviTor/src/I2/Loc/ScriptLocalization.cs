/*
 * Exposes localized UI text as static read-only properties grouped in two nested classes. Each
 * getter passes a fixed key of the form "Settings/name" or "Updater/name", matching its class and
 * property name, to LocalizationManager.GetTranslation with the same argument list. Nothing is
 * cached: the properties are expression-bodied, so every read performs a new lookup and reflects
 * whatever language the manager has at that moment. Renaming a property does not rename its key
 * string, so the two must be kept in step with the localization data by hand.
 */
using I2.Loc;
using UnityEngine;

namespace I2.Loc
{
    /// <summary>
    /// Holds no fields or state of its own; it only groups the getters, so callers write
    /// ScriptLocalization.Settings.name or ScriptLocalization.Updater.name and never create an
    /// instance.
    /// </summary>
    public static class ScriptLocalization
    { 
        /// <summary>
        /// Every key in this class begins with "Settings/", matching the class name, so all these
        /// terms sit under one category in the localization data.
        /// </summary>
        public static class Settings
        {
            /// <summary>
            /// Reading ScriptLocalization.Settings.hintAdditionalParams calls GetTranslation with
            /// "Settings/hintAdditionalParams"; a copy kept in a field holds the text of the
            /// language current when it was read, so displayed text has to be read again after a
            /// language switch.
            /// </summary>
            public static string hintAdditionalParams => LocalizationManager.GetTranslation( "Settings/hintAdditionalParams", true, 0, true, false, null, null, true );

            /// <summary>
            /// The seven arguments after the key are the same literals in every getter of both
            /// classes; to change how translations are requested, change them in every getter so
            /// all text is produced the same way.
            /// </summary>
            public static string hintVerifyGameFiles => LocalizationManager.GetTranslation( "Settings/hintVerifyGameFiles", true, 0, true, false, null, null, true );

            /// <summary>
            /// Each info key is its own term; adding another means adding a getter here and a
            /// matching entry in the localization data, since the string in the getter is the only
            /// link between them.
            /// </summary>
            public static string infoCopyright => LocalizationManager.GetTranslation( "Settings/infoCopyright", true, 0, true, false, null, null, true );

            public static string infoPrivacyPolicy => LocalizationManager.GetTranslation( "Settings/infoPrivacyPolicy", true, 0, true, false, null, null, true );

            public static string infoTermsOfServices => LocalizationManager.GetTranslation( "Settings/infoTermsOfServices", true, 0, true, false, null, null, true );

            /// <summary>
            /// The underscore in launcherUpdater_ appears in both the property name and the key,
            /// which keeps the C# identifier and the term character-for-character equal.
            /// </summary>
            public static string launcherUpdater_CheckUpdate => LocalizationManager.GetTranslation( "Settings/launcherUpdater_CheckUpdate", true, 0, true, false, null, null, true );

            public static string infoThirdPartyLicense => LocalizationManager.GetTranslation( "Settings/infoThirdPartyLicense", true, 0, true, false, null, null, true );

            /// <summary>
            /// These are properties, not constants, so they cannot appear in attribute arguments,
            /// switch case labels or default parameter values; they can only be read at run time.
            /// </summary>
            public static string mainCategoryAbout => LocalizationManager.GetTranslation( "Settings/mainCategoryAbout", true, 0, true, false, null, null, true );

            public static string mainCategoryGame => LocalizationManager.GetTranslation( "Settings/mainCategoryGame", true, 0, true, false, null, null, true );

            public static string mainCategoryGeneral => LocalizationManager.GetTranslation( "Settings/mainCategoryGeneral", true, 0, true, false, null, null, true );

            /// <summary>
            /// No getter takes arguments, so any text that varies per item has to be composed by
            /// the caller around the returned string.
            /// </summary>
            public static string operationChange => LocalizationManager.GetTranslation( "Settings/operationChange", true, 0, true, false, null, null, true );

            public static string operationReset => LocalizationManager.GetTranslation( "Settings/operationReset", true, 0, true, false, null, null, true );

            public static string operationVerifyGameFiles => LocalizationManager.GetTranslation( "Settings/operationVerifyGameFiles", true, 0, true, false, null, null, true );

            public static string prefAdditionalParams => LocalizationManager.GetTranslation( "Settings/prefAdditionalParams", true, 0, true, false, null, null, true );

            public static string prefDownloadSpeedLimit => LocalizationManager.GetTranslation( "Settings/prefDownloadSpeedLimit", true, 0, true, false, null, null, true );

            public static string prefGameInstallationPath => LocalizationManager.GetTranslation( "Settings/prefGameInstallationPath", true, 0, true, false, null, null, true );

            /// <summary>
            /// prefDownloadSpeedLimit_Unlimited is a separate term from prefDownloadSpeedLimit;
            /// reading one never reads the other, so each needs its own entry.
            /// </summary>
            public static string prefDownloadSpeedLimit_Unlimited => LocalizationManager.GetTranslation( "Settings/prefDownloadSpeedLimit_Unlimited", true, 0, true, false, null, null, true );

            public static string prefLaunchAtSystemStartup => LocalizationManager.GetTranslation( "Settings/prefLaunchAtSystemStartup", true, 0, true, false, null, null, true );

            public static string prefLauncherCloseButtonBehavior => LocalizationManager.GetTranslation( "Settings/prefLauncherCloseButtonBehavior", true, 0, true, false, null, null, true );

            /// <summary>
            /// prefLauncherCloseButtonBehavior_Exit and _Minimize are one getter per option; a list
            /// of options built from them needs a new getter and a new term for every added option.
            /// </summary>
            public static string prefLauncherCloseButtonBehavior_Exit => LocalizationManager.GetTranslation( "Settings/prefLauncherCloseButtonBehavior_Exit", true, 0, true, false, null, null, true );

            public static string prefLauncherCloseButtonBehavior_Minimize => LocalizationManager.GetTranslation( "Settings/prefLauncherCloseButtonBehavior_Minimize", true, 0, true, false, null, null, true );

            public static string prefLauncherLanguage => LocalizationManager.GetTranslation( "Settings/prefLauncherLanguage", true, 0, true, false, null, null, true );

            public static string prefOnGameLaunchBehavior => LocalizationManager.GetTranslation( "Settings/prefOnGameLaunchBehavior", true, 0, true, false, null, null, true );

            /// <summary>
            /// The three prefOnGameLaunchBehavior_ options follow the same pattern, each a getter
            /// with its own key, with no shared base lookup.
            /// </summary>
            public static string prefOnGameLaunchBehavior_Exit => LocalizationManager.GetTranslation( "Settings/prefOnGameLaunchBehavior_Exit", true, 0, true, false, null, null, true );

            public static string prefOnGameLaunchBehavior_KeepOpen => LocalizationManager.GetTranslation( "Settings/prefOnGameLaunchBehavior_KeepOpen", true, 0, true, false, null, null, true );

            public static string prefOnGameLaunchBehavior_Minimize => LocalizationManager.GetTranslation( "Settings/prefOnGameLaunchBehavior_Minimize", true, 0, true, false, null, null, true );

            public static string prefTextLanguage => LocalizationManager.GetTranslation( "Settings/prefTextLanguage", true, 0, true, false, null, null, true );

            public static string prefVoiceLanguage => LocalizationManager.GetTranslation( "Settings/prefVoiceLanguage", true, 0, true, false, null, null, true );

            /// <summary>
            /// The subCategoryVersionInfo_ terms hold only fixed text; any version number shown
            /// beside them has to come from elsewhere and be joined by the caller.
            /// </summary>
            public static string subCategoryVersionInfo => LocalizationManager.GetTranslation( "Settings/subCategoryVersionInfo", true, 0, true, false, null, null, true );

            public static string subCategoryVersionInfo_LauncherVersion => LocalizationManager.GetTranslation( "Settings/subCategoryVersionInfo_LauncherVersion", true, 0, true, false, null, null, true );

            public static string subCategoryVersionInfo_PrelauncherVersion => LocalizationManager.GetTranslation( "Settings/subCategoryVersionInfo_PrelauncherVersion", true, 0, true, false, null, null, true );

            /// <summary>
            /// Reading a getter inside a loop that runs every frame repeats the lookup on every
            /// read, so a caller that needs the same text several times in one pass can read it
            /// once into a local.
            /// </summary>
            public static string alertSettingsSaved => LocalizationManager.GetTranslation( "Settings/alertSettingsSaved", true, 0, true, false, null, null, true );

            public static string launcherUpdater_CheckingUpdate => LocalizationManager.GetTranslation( "Settings/launcherUpdater_CheckingUpdate", true, 0, true, false, null, null, true );

            public static string launcherUpdater_DownloadingUpdate => LocalizationManager.GetTranslation( "Settings/launcherUpdater_DownloadingUpdate", true, 0, true, false, null, null, true );

            public static string launcherUpdater_Download => LocalizationManager.GetTranslation( "Settings/launcherUpdater_Download", true, 0, true, false, null, null, true );

            public static string launcherUpdater_AlreadyLatestVersion => LocalizationManager.GetTranslation( "Settings/launcherUpdater_AlreadyLatestVersion", true, 0, true, false, null, null, true );

            public static string launcherUpdater_DownloadHint => LocalizationManager.GetTranslation( "Settings/launcherUpdater_DownloadHint", true, 0, true, false, null, null, true );

            public static string launcherUpdater_Restarting => LocalizationManager.GetTranslation( "Settings/launcherUpdater_Restarting", true, 0, true, false, null, null, true );

            /// <summary>
            /// The order of these getters has no effect: each one resolves its own key string, so
            /// members can be moved or regrouped without changing what they return.
            /// </summary>
            public static string launcherUpdater_DownloadedPressToRestart => LocalizationManager.GetTranslation( "Settings/launcherUpdater_DownloadedPressToRestart", true, 0, true, false, null, null, true );

            public static string launcherUpdater_Restart => LocalizationManager.GetTranslation( "Settings/launcherUpdater_Restart", true, 0, true, false, null, null, true );

            public static string prefMinimizeToTray => LocalizationManager.GetTranslation( "Settings/prefMinimizeToTray", true, 0, true, false, null, null, true );

            public static string operationChangeLanguage => LocalizationManager.GetTranslation( "Settings/operationChangeLanguage", true, 0, true, false, null, null, true );

            public static string operationOpenGameFiles => LocalizationManager.GetTranslation( "Settings/operationOpenGameFiles", true, 0, true, false, null, null, true );

            /// <summary>
            /// The properties have no setter, so assigning to one does not compile; text can only
            /// be changed through the localization data.
            /// </summary>
            public static string launcherUpdater_FailedToGetRemoteVersion => LocalizationManager.GetTranslation( "Settings/launcherUpdater_FailedToGetRemoteVersion", true, 0, true, false, null, null, true );

            public static string launcherUpdater_RemoteVersionLowerThanLocal => LocalizationManager.GetTranslation( "Settings/launcherUpdater_RemoteVersionLowerThanLocal", true, 0, true, false, null, null, true );

        }	 	

        /// <summary>
        /// Every key here begins with "Updater/"; property names mix PascalCase and camelCase, and
        /// since each key copies its property name exactly, the same mix appears in the term names.
        /// </summary>
        public static class Updater
        {
            /// <summary>
            /// UpdateDecompressingArchive and UpdateDecompressedArchive are distinct terms
            /// differing only in their suffix; each getter requests only its own key.
            /// </summary>
            public static string UpdateDecompressingArchive => LocalizationManager.GetTranslation( "Updater/UpdateDecompressingArchive", true, 0, true, false, null, null, true );

            public static string LogsFileNotWritable => LocalizationManager.GetTranslation( "Updater/LogsFileNotWritable", true, 0, true, false, null, null, true );

            public static string NotAvailableNetwork => LocalizationManager.GetTranslation( "Updater/NotAvailableNetwork", true, 0, true, false, null, null, true );

            public static string NotAvailableServers => LocalizationManager.GetTranslation( "Updater/NotAvailableServers", true, 0, true, false, null, null, true );

            /// <summary>
            /// Like every getter, this one resolves anew on each read, so text fetched before a
            /// language change stays in the old language until read again.
            /// </summary>
            public static string UpdateCheckedFile => LocalizationManager.GetTranslation( "Updater/UpdateCheckedFile", true, 0, true, false, null, null, true );

            public static string UpdateDecompressedArchive => LocalizationManager.GetTranslation( "Updater/UpdateDecompressedArchive", true, 0, true, false, null, null, true );

            public static string UpdateDownloadedArchive => LocalizationManager.GetTranslation( "Updater/UpdateDownloadedArchive", true, 0, true, false, null, null, true );

            public static string UpdateDownloadingArchive => LocalizationManager.GetTranslation( "Updater/UpdateDownloadingArchive", true, 0, true, false, null, null, true );

            public static string UpdateDownloadingFile => LocalizationManager.GetTranslation( "Updater/UpdateDownloadingFile", true, 0, true, false, null, null, true );

            public static string UpdateFixedAttributes => LocalizationManager.GetTranslation( "Updater/UpdateFixedAttributes", true, 0, true, false, null, null, true );

            public static string UpdateFixedMetadata => LocalizationManager.GetTranslation( "Updater/UpdateFixedMetadata", true, 0, true, false, null, null, true );

            public static string UpdateProcessCompleted => LocalizationManager.GetTranslation( "Updater/UpdateProcessCompleted", true, 0, true, false, null, null, true );

            public static string UpdateProcessFailed => LocalizationManager.GetTranslation( "Updater/UpdateProcessFailed", true, 0, true, false, null, null, true );

            public static string UpdateProcessProgressing => LocalizationManager.GetTranslation( "Updater/UpdateProcessProgressing", true, 0, true, false, null, null, true );

            /// <summary>
            /// UpdateProcessed*File and UpdateProcessing*File come as four pairs, for
            /// ChangedAttributes, Deleted, New and Updated; each of the eight getters requests only
            /// its own key, never its partner's.
            /// </summary>
            public static string UpdateProcessedChangedAttributesFile => LocalizationManager.GetTranslation( "Updater/UpdateProcessedChangedAttributesFile", true, 0, true, false, null, null, true );

            public static string UpdateProcessedDeletedFile => LocalizationManager.GetTranslation( "Updater/UpdateProcessedDeletedFile", true, 0, true, false, null, null, true );

            public static string UpdateProcessedNewFile => LocalizationManager.GetTranslation( "Updater/UpdateProcessedNewFile", true, 0, true, false, null, null, true );

            public static string UpdateProcessedUpdatedFile => LocalizationManager.GetTranslation( "Updater/UpdateProcessedUpdatedFile", true, 0, true, false, null, null, true );

            public static string UpdateProcessingChangedAttributesFile => LocalizationManager.GetTranslation( "Updater/UpdateProcessingChangedAttributesFile", true, 0, true, false, null, null, true );

            public static string UpdateProcessingDeletedFile => LocalizationManager.GetTranslation( "Updater/UpdateProcessingDeletedFile", true, 0, true, false, null, null, true );

            public static string UpdateProcessingNewFile => LocalizationManager.GetTranslation( "Updater/UpdateProcessingNewFile", true, 0, true, false, null, null, true );

            public static string UpdateProcessingUpdatedFile => LocalizationManager.GetTranslation( "Updater/UpdateProcessingUpdatedFile", true, 0, true, false, null, null, true );

            /// <summary>
            /// UpdateRepairedFile, UpdateRestartNeeded and UpdateUnchangedFile each read their own
            /// term under the Updater category, with the same fixed arguments as the rest.
            /// </summary>
            public static string UpdateRepairedFile => LocalizationManager.GetTranslation( "Updater/UpdateRepairedFile", true, 0, true, false, null, null, true );

            public static string UpdateRestartNeeded => LocalizationManager.GetTranslation( "Updater/UpdateRestartNeeded", true, 0, true, false, null, null, true );

            public static string UpdateUnchangedFile => LocalizationManager.GetTranslation( "Updater/UpdateUnchangedFile", true, 0, true, false, null, null, true );

            /// <summary>
            /// Keys beginning with alert, info, text and tip share the Updater category with the
            /// Update keys; the prefix is part of the term name and not a separate grouping in
            /// code.
            /// </summary>
            public static string alertExitLauncherConfirm => LocalizationManager.GetTranslation( "Updater/alertExitLauncherConfirm", true, 0, true, false, null, null, true );

            public static string infoPendingUpdate => LocalizationManager.GetTranslation( "Updater/infoPendingUpdate", true, 0, true, false, null, null, true );

            public static string infoRetrievingUrl => LocalizationManager.GetTranslation( "Updater/infoRetrievingUrl", true, 0, true, false, null, null, true );

            /// <summary>
            /// textCancel, textContinue and textOK are short terms looked up like the rest; keeping
            /// them here lets one term be shared by any caller rather than repeated per screen.
            /// </summary>
            public static string textCancel => LocalizationManager.GetTranslation( "Updater/textCancel", true, 0, true, false, null, null, true );

            public static string textContinue => LocalizationManager.GetTranslation( "Updater/textContinue", true, 0, true, false, null, null, true );

            public static string textOK => LocalizationManager.GetTranslation( "Updater/textOK", true, 0, true, false, null, null, true );

            public static string textStartGame => LocalizationManager.GetTranslation( "Updater/textStartGame", true, 0, true, false, null, null, true );

            public static string textUpdateGame => LocalizationManager.GetTranslation( "Updater/textUpdateGame", true, 0, true, false, null, null, true );

            public static string textUpdating => LocalizationManager.GetTranslation( "Updater/textUpdating", true, 0, true, false, null, null, true );

            public static string localizedGameName => LocalizationManager.GetTranslation( "Updater/localizedGameName", true, 0, true, false, null, null, true );

            public static string tipFailedToRetrieveUrl => LocalizationManager.GetTranslation( "Updater/tipFailedToRetrieveUrl", true, 0, true, false, null, null, true );

            public static string tipUpdateProcessFailedAndRetry => LocalizationManager.GetTranslation( "Updater/tipUpdateProcessFailedAndRetry", true, 0, true, false, null, null, true );

            /// <summary>
            /// CollectingIndexMetadata through CalculatingPatchesShortestPath are separate keys; a
            /// caller stepping through several of them does a fresh lookup at each step.
            /// </summary>
            public static string CollectingIndexMetadata => LocalizationManager.GetTranslation( "Updater/CollectingIndexMetadata", true, 0, true, false, null, null, true );

            public static string CollectingCurrentBuildInfo => LocalizationManager.GetTranslation( "Updater/CollectingCurrentBuildInfo", true, 0, true, false, null, null, true );

            public static string CheckingForServerAvailability => LocalizationManager.GetTranslation( "Updater/CheckingForServerAvailability", true, 0, true, false, null, null, true );

            public static string CheckingForNetworkAvailability => LocalizationManager.GetTranslation( "Updater/CheckingForNetworkAvailability", true, 0, true, false, null, null, true );

            public static string CalculatingPatchesShortestPath => LocalizationManager.GetTranslation( "Updater/CalculatingPatchesShortestPath", true, 0, true, false, null, null, true );

            /// <summary>
            /// The four SIMPLE_ getters request keys that include the SIMPLE_ prefix, so they are
            /// distinct from similarly named terms such as UpdateDownloadingArchive and both must
            /// exist in the data.
            /// </summary>
            public static string SIMPLE_DownloadingAndUpdatingFiles => LocalizationManager.GetTranslation( "Updater/SIMPLE_DownloadingAndUpdatingFiles", true, 0, true, false, null, null, true );

            public static string SIMPLE_UpdateDownloadingArchive => LocalizationManager.GetTranslation( "Updater/SIMPLE_UpdateDownloadingArchive", true, 0, true, false, null, null, true );

            public static string SIMPLE_UpdateUnpackingArchive => LocalizationManager.GetTranslation( "Updater/SIMPLE_UpdateUnpackingArchive", true, 0, true, false, null, null, true );

            public static string SIMPLE_PreparingUpdate => LocalizationManager.GetTranslation( "Updater/SIMPLE_PreparingUpdate", true, 0, true, false, null, null, true );

            public static string tipFailedToStartGame => LocalizationManager.GetTranslation( "Updater/tipFailedToStartGame", true, 0, true, false, null, null, true );
            
            /// <summary>
            /// alertExitLauncherConfirmShortVersion is a separate term from
            /// alertExitLauncherConfirm; neither getter derives its text from the other.
            /// </summary>
            public static string alertExitLauncherConfirmShortVersion => LocalizationManager.GetTranslation("Updater/alertExitLauncherConfirmShortVersion", true, 0, true, false, null, null, true);

            /// <summary>
            /// The status keys are read each time like all others, so a status line that stays on
            /// screen while the language changes keeps its old text until it is read again.
            /// </summary>
            public static string statusCheckingDownloadedFiles => LocalizationManager.GetTranslation( "Updater/statusCheckingDownloadedFiles", true, 0, true, false, null, null, true );

            public static string statusFetchingIndex => LocalizationManager.GetTranslation( "Updater/statusFetchingIndex", true, 0, true, false, null, null, true );

            public static string statusValidatingLocalFiles => LocalizationManager.GetTranslation( "Updater/statusValidatingLocalFiles", true, 0, true, false, null, null, true );

            public static string textCalculatingRemainingTime => LocalizationManager.GetTranslation( "Updater/textCalculatingRemainingTime", true, 0, true, false, null, null, true );

            public static string textCheckingForUpdate => LocalizationManager.GetTranslation( "Updater/textCheckingForUpdate", true, 0, true, false, null, null, true );

            public static string textPauseDownload => LocalizationManager.GetTranslation( "Updater/textPauseDownload", true, 0, true, false, null, null, true );

            public static string textPaused => LocalizationManager.GetTranslation( "Updater/textPaused", true, 0, true, false, null, null, true );

            public static string textPressToContinue => LocalizationManager.GetTranslation( "Updater/textPressToContinue", true, 0, true, false, null, null, true );

            public static string textLaunchingShort => LocalizationManager.GetTranslation( "Updater/textLaunchingShort", true, 0, true, false, null, null, true );

            public static string textGameRunning => LocalizationManager.GetTranslation( "Updater/textGameRunning", true, 0, true, false, null, null, true );

            public static string textError => LocalizationManager.GetTranslation( "Updater/textError", true, 0, true, false, null, null, true );

            /// <summary>
            /// textCheckingShort, textLaunchingShort and textVerifyingFilesShort are their own
            /// terms, separate from the longer texts with similar names.
            /// </summary>
            public static string textCheckingShort => LocalizationManager.GetTranslation( "Updater/textCheckingShort", true, 0, true, false, null, null, true );

            public static string textInstallGame => LocalizationManager.GetTranslation( "Updater/textInstallGame", true, 0, true, false, null, null, true );

            public static string textInitializing => LocalizationManager.GetTranslation( "Updater/textInitializing", true, 0, true, false, null, null, true );

            public static string textShowLauncherMainWindow => LocalizationManager.GetTranslation( "Updater/textShowLauncherMainWindow", true, 0, true, false, null, null, true );

            public static string textExitLauncher => LocalizationManager.GetTranslation( "Updater/textExitLauncher", true, 0, true, false, null, null, true );

            public static string textVerifyingFilesShort => LocalizationManager.GetTranslation("Updater/textVerifyingFilesShort", true, 0, true, false, null, null, true);

            /// <summary>
            /// Renaming either of these last two getters requires changing the key string on the
            /// same line as well, or the getter will request a term that does not match the data.
            /// </summary>
            public static string alertEpicLoggingInWait => LocalizationManager.GetTranslation("Updater/alertEpicLoggingInWait", true, 0, true, false, null, null, true);

            public static string alertEpicLogginFailAndRestart => LocalizationManager.GetTranslation("Updater/alertEpicLogginFailAndRestart", true, 0, true, false, null, null, true);
        }
    }
}
