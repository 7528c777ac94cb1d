using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalviTor.Patch.Core.Client.IO;
using CalviTor.Patch.Core.IO;
using CalviTor.Patch.Core.Utilities;

namespace CalviTor.Patch.Core.Client
{
    /// <summary>
    /// Brings the local files in line with the latest build: every file of the chosen languages'
    /// subset that is missing or differs is downloaded. Its progress amount is the bytes to
    /// download (the whole subset until local files have been compared).
    /// </summary>
    public class Repairer : IUpdater
    {
        private readonly UpdatingContext _context;
        private List<DownloadEntry> _toDownload;

        public Repairer(UpdatingContext context)
        {
            _context = context;
        }

        public long ProgressRangeAmount()
        {
            var toDownload = _toDownload;
            if (toDownload != null)
            {
                return toDownload.Sum(e => e.Definition.Size);
            }
            return _context.CurrentBuildDefinition?.GetEntrySubset().Sum(f => f.Size) ?? 0;
        }

        public void Update()
        {
            _toDownload = null;
            _context.UpdateDeferred = false;
            _context.DirtyFiles = new List<string>();
            var reporter = _context.ProgressReporter;

            reporter.ReportState(LauncherStates.CheckingFilesForUpdate);
            var definition = _context.LoadBuildDefinition();
            var preferences = LauncherManager.Instance.CurrentPreferences;
            definition.UpdateCustomizedEntrySubset(new[] { preferences.gameLanguage }, new[] { preferences.audioLanguage }, false);

            var gamePath = _context.Settings.GetGamePath();
            var toDownload = new List<DownloadEntry>();
            foreach (var file in definition.GetEntrySubset())
            {
                _context.ThrowIfCancelled();
                var path = PathsManager.Combine(gamePath, file.RelativePath);
                if (!IsValid(path, file, _context.ValidateAllFiles))
                {
                    toDownload.Add(new DownloadEntry(_context.GetFileUrl(file), path, file));
                }
            }
            _toDownload = toDownload;
            _context.Logger.Info($"{toDownload.Count} files ({ProgressRangeAmount()} bytes) to download for version {_context.CurrentVersion}.");
            if (toDownload.Count == 0)
            {
                return;
            }

            if (_context.ConfirmUpdates)
            {
                _context.UpdateDeferred = true;
                return;
            }

            _context.ThrowIfCancelled();
            reporter.BeginDownload(ProgressRangeAmount(), definition.GetEntrySubset().Sum(f => f.Size));
            reporter.ReportState(LauncherStates.DownloadingFiles);
            _context.Downloader.Download(toDownload, null, reporter.AddDownloaded, null);
            _context.ThrowIfCancelled();

            var launcherPath = Path.GetFullPath(Environment.GetCommandLineArgs()[0]);
            foreach (var entry in toDownload)
            {
                if (_context.ValidateDownloads && !IsValid(entry.DestinationFile, entry.Definition, true))
                {
                    throw new InvalidDataException($"The downloaded file {entry.Definition.RelativePath} does not match its size or hash.");
                }
                ApplyDefinition(entry.DestinationFile, entry.Definition);
                if (Path.GetFullPath(entry.DestinationFile) == launcherPath)
                {
                    _context.DirtyFiles.Add(entry.Definition.RelativePath);
                }
            }
        }

        /// <summary>
        /// Size must match. A file that still has the size, time and attributes a download gave it
        /// counts as valid without hashing, unless hashing is forced; otherwise the hash decides, and
        /// a matching file gets its time and attributes back. An empty hash is not checked.
        /// </summary>
        private bool IsValid(string path, FileDefinition file, bool forceHash)
        {
            var info = new FileInfo(path);
            if (!info.Exists || info.Length != file.Size)
            {
                return false;
            }
            if (!forceHash && info.LastWriteTimeUtc == file.LastWriting.ToUniversalTime() && info.Attributes == file.Attributes)
            {
                return true;
            }
            if (!string.IsNullOrEmpty(file.Hash) && Hashing.GetFileHash(path, _context.FileSystem) != file.Hash)
            {
                return false;
            }
            ApplyDefinition(path, file);
            return true;
        }

        private void ApplyDefinition(string path, FileDefinition file)
        {
            _context.FileSystem.SetFileAttributes(path, file.Attributes);
            _context.FileSystem.SetLastWriteTime(path, file.LastWriting);
        }
    }
}
