/// <summary>
/// Four progress marks numbered 0 to 3; NotStarted is the default.
/// </summary>
public enum LauncherProgressionRecord
{
    NotStarted,
    DownloadStarted,
    DownloadFinished,
    GameLaunchAttempted
}
