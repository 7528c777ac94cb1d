/*
 * Holds a launcher version and formats it as a labelled string.
 */
using System;

namespace PreLauncher {
    public class VersionInfo
    {
        public Version LauncherVersion;

        public override string ToString()
        {
            return " Launcher Version: " + LauncherVersion;
        }
    }
}
