/*
 * Launcher behaviour choices for after a game launch and for the exit button.
 */
namespace PBEXLauncher.Common
{
    public enum AfterLaunchBehaviour
    {
        CloseLauncher,
        MinimizeLauncher,
        KeepLauncherOpen
    }

    public enum ExitButtonBehaviour
    {
        CloseLauncher,
        MinimizeLauncher
    }
}
