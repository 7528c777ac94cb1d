/// <summary>
/// Fourteen launcher states numbered 0 to 13 in declaration order; inserting one renumbers all
/// later members.
/// </summary>
public enum LauncherStates
{
    LauncherApplicationStarted,
    FetchingRemoteConfig,
    CheckingFilesForUpdate,
    DownloadingFiles,
    DownloadPaused,
    WaitingToLaunchGame,
    LaunchingGame,
    GameRunning,
    GameExited,
    Error,
    FetchingFullInstallSize,
    WaitingToStartInstall,
    WaitingToStartUpdate,
    InitiatingLauncherCore
}
