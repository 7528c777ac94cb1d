/*
 * Holds the launcher's user settings as public fields in a serializable class. GetCopy makes a
 * separate instance, assigning each field from the source, so settings can be edited on the copy
 * without changing the original object.
 */
using System;

namespace PBEXLauncher.Common
{
    [Serializable]
    public class LauncherPreferences
    {
        public string launcherApplicationLanguage;
        public string gameLanguage;
        public string audioLanguage;
        public string rootPath;
        public AfterLaunchBehaviour afterLaunchBehaviour;
        public string additionalArguments;
        public int downloadSpeedLimit;
        public bool launchAtStartup;
        public ExitButtonBehaviour exitButtonBehaviour;

        /// <summary>
        /// A null source throws NullReferenceException on the first field read; the two behaviour
        /// fields are assigned as they are.
        /// </summary>
        public static LauncherPreferences GetCopy(LauncherPreferences source)
        {
            LauncherPreferences copiedPreferences = new LauncherPreferences
            {
                launcherApplicationLanguage = source.launcherApplicationLanguage,
                gameLanguage = source.gameLanguage,
                audioLanguage = source.audioLanguage,
                rootPath = source.rootPath,
                afterLaunchBehaviour = source.afterLaunchBehaviour,
                additionalArguments = source.additionalArguments,
                downloadSpeedLimit = source.downloadSpeedLimit,
                launchAtStartup = source.launchAtStartup,
                exitButtonBehaviour = source.exitButtonBehaviour
            };
            return copiedPreferences;
        }
    }
}
