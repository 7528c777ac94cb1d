using System.Diagnostics;

namespace CalviTor.Patch.Launcher.Scripts.Utilities
{
    public static class ApplicationStarter
    {
        /// <summary>
        /// Starts the program without waiting for it. A missing file throws.
        /// </summary>
        public static void StartApplication(string filePath, string arguments)
        {
            Process.Start(new ProcessStartInfo(filePath, arguments) { UseShellExecute = false });
        }
    }
}
