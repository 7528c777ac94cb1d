namespace CalviTor.Patch.Core.Client
{
    public class LauncherSettings : ILauncherSettings, ISettings
    {
        public string RootPath { get; set; }
        public string AppDataPath { get; set; }
        public bool DebugMode { get; set; }

        /// <summary>
        /// How often SmartDownloader tries one file before the update fails.
        /// </summary>
        public int PatchDownloadAttempts { get; set; } = 3;

        /// <summary>
        /// When set, a restart after an update starts its executable instead of the launcher.
        /// </summary>
        public UpdaterSafeModeDefinition PatcherUpdaterSafeMode { get; set; }

        /// <summary>
        /// The game is installed into the root path itself.
        /// </summary>
        public string GetGamePath() => RootPath;

        public string ToDebugString()
        {
            return $"RootPath: {RootPath}\n" +
                   $"GamePath: {GetGamePath()}\n" +
                   $"AppDataPath: {AppDataPath}\n" +
                   $"DebugMode: {DebugMode}\n" +
                   $"PatchDownloadAttempts: {PatchDownloadAttempts}\n" +
                   $"PatcherUpdaterSafeMode: {PatcherUpdaterSafeMode?.ExecutableToRun ?? "off"}";
        }
    }
}
