// Replacement for the SimpleDiskUtils asset (DiskUtils): free space of a drive or mount, read from System.IO.DriveInfo.
using System;
using System.IO;

namespace SimpleDiskUtils
{
    public static class DiskUtils
    {
        // Free megabytes of the drive (Windows) or mount (Linux, macOS) that holds the given path; 0 if none does.
        public static long CheckAvailableSpace(string drive)
        {
            var comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            string path = Path.GetFullPath(drive);
            DriveInfo best = null;
            foreach (var d in DriveInfo.GetDrives())
            {
                string root = d.RootDirectory.FullName;
                bool contains = path.StartsWith(root, comparison)
                    && (path.Length == root.Length || root.EndsWith(Path.DirectorySeparatorChar.ToString()) || path[root.Length] == Path.DirectorySeparatorChar);
                if (contains && (best == null || root.Length > best.RootDirectory.FullName.Length))
                {
                    best = d;
                }
            }
            return best == null ? 0 : best.AvailableFreeSpace / (1024 * 1024);
        }
    }
}
