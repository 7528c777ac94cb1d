namespace CalviTor.Patch.Core.Client
{
    /// <summary>
    /// Read from SettingsOverride.json in the app data folder, when that file exists.
    /// </summary>
    public class SettingsOverride
    {
        public bool DebugMode { get; set; }
        public UpdaterSafeModeDefinition PatcherUpdaterSafeMode { get; set; }
    }
}
