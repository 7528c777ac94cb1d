namespace CalviTor.Patch.Core
{
    /// <summary>
    /// Names the executable to start instead of the launcher when an update needs a restart.
    /// </summary>
    public class UpdaterSafeModeDefinition
    {
        public string ExecutableToRun { get; set; }
    }
}
