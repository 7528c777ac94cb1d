/*
 * Runs end-to-end patching scenarios through PatchHost for each ContentDownloader where it
 * matters: first install, language subsets, rechecks, forced verification, new published builds,
 * manual and cancelled updates, missing files, resumed partial downloads, the backup URL and
 * install-size calculation. Most tests run an update, change files on the server or in the game
 * folder, clear the server log, run again, and check both the number of file requests and the
 * resulting bytes. The last two tests build an index-only UpdatingContext directly, as the manager
 * does when it sizes an install.
 */
using System;
using System.IO;
using System.Linq;
using CalviTor.Patch.Core.Client;
using CalviTor.Patch.Launcher.Scripts;
using CalviTor.Patch.Utilities;
using CalviTor.Patch.Utilities.Serializing;
using UnityEngine;
using Xunit;

namespace CalviTor.Tests
{
    /// <summary>
    /// Every test shares the static Engine, so they are kept in one xUnit collection that does not
    /// run in parallel.
    /// </summary>
    [Collection("Engine")]
    public class PatchTests
    {
        [Theory]
        [InlineData(ContentDownloader.BestHttpDownloader)]
        [InlineData(ContentDownloader.ChunkedDownloader)]
        [InlineData(ContentDownloader.SmartDownloader)]
        public void FirstInstallDownloadsTheChosenLanguagesAndEndsReadyToLaunch(ContentDownloader downloader)
        {
            using (var host = new PatchHost(downloader))
            {
                // The preferences pick English text and audio, so the Japanese localization and
                // audio files are never downloaded.
                Assert.Equal(LauncherStates.WaitingToLaunchGame, host.RunUpdate());

                Assert.Equal(File.ReadAllBytes(host.ServerFile("1.0.0", "Data/big.bin")), File.ReadAllBytes(host.GameFile("Data/big.bin")));
                Assert.True(File.Exists(host.GameFile("Game.exe")));
                Assert.True(File.Exists(host.GameFile("Localization/English/text.txt")));
                Assert.True(File.Exists(host.GameFile("Audio/English/voice.bin")));
                Assert.False(File.Exists(host.GameFile("Localization/Japanese/text.txt")));
                Assert.False(File.Exists(host.GameFile("Audio/Japanese/voice.bin")));
                Assert.Equal("1.0.0", host.Launcher.GetCurrentContextVersion());
                Assert.Equal(LauncherProgressionRecord.DownloadFinished, host.Manager.Progression);
            }
        }

        [Fact]
        public void InstalledGameStartsWithItsLanguagesAndIndexVersion()
        {
            using (var host = new PatchHost())
            {
                host.RunUpdate();

                host.Launcher.LaunchGame();

                var arguments = host.GameFile("game_args.txt");
                // The started game writes its arguments to game_args.txt, and the test waits until
                // that file exists and is non-empty.
                Assert.True(Engine.RunUntil(() => File.Exists(arguments) && File.ReadAllText(arguments).Length > 0));
                Assert.Contains("-languageText:English -languageVoice:English -indexVersion:1.0.0", File.ReadAllText(arguments));
            }
        }

        [Fact]
        public void RecheckDownloadsOnlyFilesWhoseSizeOrHashDiffer()
        {
            using (var host = new PatchHost())
            {
                host.RunUpdate();
                // Changes the content (and so the write time) of common.txt while keeping its
                // length, and shortens the English text file, so both count as changed.
                File.WriteAllText(host.GameFile("Data/common.txt"), "Shared game data, version 9.9.9\n");
                File.WriteAllText(host.GameFile("Localization/English/text.txt"), "Hello there\n");
                host.ClearServerLog();

                Assert.Equal(LauncherStates.WaitingToLaunchGame, host.RunUpdate());

                // Exactly the two changed files are downloaded again; every untouched file is
                // skipped.
                Assert.Equal(2, host.FileRequests());
                Assert.Equal(File.ReadAllText(host.ServerFile("1.0.0", "Data/common.txt")), File.ReadAllText(host.GameFile("Data/common.txt")));
                Assert.Equal("Hello\n", File.ReadAllText(host.GameFile("Localization/English/text.txt")));
            }
        }

        [Fact]
        public void VerifyGameFilesHashesFilesThatLookUnchanged()
        {
            using (var host = new PatchHost())
            {
                host.RunUpdate();
                var path = host.GameFile("Data/common.txt");
                var time = File.GetLastWriteTimeUtc(path);
                // "9.9.9" and "1.0.0" have the same length, and the write time is put back, so
                // size and timestamp both match the installed file.
                File.WriteAllText(path, "Shared game data, version 9.9.9\n");
                File.SetLastWriteTimeUtc(path, time);
                host.ClearServerLog();

                host.RunUpdate();
                // An ordinary update trusts matching size and time and downloads nothing.
                Assert.Equal(0, host.FileRequests());

                host.Manager.VerifyGameFiles();
                // VerifyGameFiles hashes every file, finds the changed one, and downloads only it.
                Assert.True(Engine.RunUntil(() => host.FileRequests() == 1 && host.State == LauncherStates.WaitingToLaunchGame));
                Assert.Equal("Shared game data, version 1.0.0\n", File.ReadAllText(path));
            }
        }

        [Fact]
        public void AnotherLanguageDownloadsItsFilesOnly()
        {
            using (var host = new PatchHost())
            {
                host.RunUpdate();
                host.Manager.CurrentPreferences.audioLanguage = "Japanese";
                host.ClearServerLog();

                host.RunUpdate();

                // Only the file for the newly chosen audio language, Audio/Japanese/voice.bin, is
                // downloaded.
                Assert.Equal(1, host.FileRequests());
                Assert.True(File.Exists(host.GameFile("Audio/Japanese/voice.bin")));
            }
        }

        [Fact]
        public void PublishedBuildIsBroughtByTheNextUpdate()
        {
            using (var host = new PatchHost())
            {
                host.RunUpdate();
                host.Publish("1.0.1");
                host.ClearServerLog();

                Assert.Equal(LauncherStates.WaitingToLaunchGame, host.RunUpdate());

                // Version 1.0.1 needs two file downloads, one of them the new Data/new.txt.
                Assert.Equal(2, host.FileRequests());
                Assert.Equal("Added in version 1.0.1\n", File.ReadAllText(host.GameFile("Data/new.txt")));
                Assert.Equal("1.0.1", host.Launcher.GetCurrentContextVersion());
            }
        }

        [Fact]
        public void ManualUpdateWaitsForTheUserToStartIt()
        {
            using (var host = new PatchHost())
            {
                host.RunUpdate();
                host.Manager.manualUpdate = true;
                host.Publish("1.0.1");

                // With manualUpdate on, a newer version stops at WaitingToStartUpdate and
                // downloads nothing until the main button is clicked.
                Assert.Equal(LauncherStates.WaitingToStartUpdate, host.RunUpdate());
                Assert.False(File.Exists(host.GameFile("Data/new.txt")));

                host.Manager.OnMainButtonClick();
                Assert.True(Engine.RunUntil(() => host.State == LauncherStates.WaitingToLaunchGame));
                Assert.True(File.Exists(host.GameFile("Data/new.txt")));
            }
        }

        [Theory]
        [InlineData(ContentDownloader.BestHttpDownloader)]
        [InlineData(ContentDownloader.ChunkedDownloader)]
        [InlineData(ContentDownloader.SmartDownloader)]
        public void MissingFileEndsInTheRetryBox(ContentDownloader downloader)
        {
            using (var host = new PatchHost(downloader))
            {
                // Deleting one served file makes the download fail for every downloader, and the
                // update ends in the retry box.
                File.Delete(host.ServerFile("1.0.0", "Data/big.bin"));

                Assert.Equal(LauncherStates.Error, host.RunUpdate());
                Assert.True(host.MessageBoxShown);
            }
        }

        [Fact]
        public void MissingIndexEndsInTheRetryBox()
        {
            using (var host = new PatchHost())
            {
                File.Delete(Path.Combine(host.ServerFolder, "patch", "index.json"));

                Assert.Equal(LauncherStates.Error, host.RunUpdate());
                Assert.True(host.MessageBoxShown);
            }
        }

        [Theory]
        [InlineData(ContentDownloader.BestHttpDownloader)]
        [InlineData(ContentDownloader.ChunkedDownloader)]
        [InlineData(ContentDownloader.SmartDownloader)]
        public void CancelStopsWithoutTheBoxAndCanBeResumed(ContentDownloader downloader)
        {
            using (var host = new PatchHost(downloader))
            {
                host.Launcher.Init();
                // Cancels straight after Init, so the update stops with its download still in
                // progress. The test expects WaitingToStartUpdate with no message box.
                host.Launcher.CancelUpdate();
                Assert.True(Engine.RunUntil(() => host.State == LauncherStates.WaitingToStartUpdate));
                Assert.False(host.MessageBoxShown);

                host.Manager.OnMainButtonClick();
                Assert.True(Engine.RunUntil(() => host.State == LauncherStates.WaitingToLaunchGame));
                Assert.True(File.Exists(host.GameFile("Data/big.bin")));
            }
        }

        [Theory]
        [InlineData(ContentDownloader.BestHttpDownloader, ".tmp")]
        [InlineData(ContentDownloader.SmartDownloader, ".part")]
        public void PartialDownloadIsResumed(ContentDownloader downloader, string suffix)
        {
            using (var host = new PatchHost(downloader))
            {
                var content = File.ReadAllBytes(host.ServerFile("1.0.0", "Data/big.bin"));
                Directory.CreateDirectory(host.GameFile("Data"));
                // Leaves the first 1200 * 1024 = 1,228,800 bytes under the suffix this downloader
                // uses for partial files.
                File.WriteAllBytes(host.GameFile("Data/big.bin") + suffix, content.Take(1200 * 1024).ToArray());

                Assert.Equal(LauncherStates.WaitingToLaunchGame, host.RunUpdate());

                // A 206 response proves the download continued from the partial file with a range
                // request, instead of starting over.
                Assert.Contains("/files/Data/big.bin 206", host.ServerLog);
                Assert.Equal(content, File.ReadAllBytes(host.GameFile("Data/big.bin")));
            }
        }

        [Fact]
        public void BackupUrlServesTheFilesAtFullRate()
        {
            using (var host = new PatchHost())
            {
                // After the move, the primary URL keeps only index.json and 1.0.0/build.json, so
                // every file has to come from the backup.
                Directory.Move(Path.Combine(host.ServerFolder, "patch"), Path.Combine(host.ServerFolder, "backup"));
                Directory.CreateDirectory(Path.Combine(host.ServerFolder, "patch", "1.0.0"));
                File.Copy(Path.Combine(host.ServerFolder, "backup", "index.json"), Path.Combine(host.ServerFolder, "patch", "index.json"));
                File.Copy(Path.Combine(host.ServerFolder, "backup", "1.0.0", "build.json"), Path.Combine(host.ServerFolder, "patch", "1.0.0", "build.json"));
                host.Manager.CurrentInfoServerSettings.backup_patch_url = host.BaseUrl + "/backup/";
                // A use rate of 100 sends every file download to the backup URL.
                host.Manager.CurrentInfoServerSettings.backup_patch_url_use_rate = 100;

                Assert.Equal(LauncherStates.WaitingToLaunchGame, host.RunUpdate());
                Assert.Contains("/backup/1.0.0/files/Data/big.bin", host.ServerLog);
            }
        }

        [Fact]
        public void InstallSizeFollowsTheChosenLanguages()
        {
            using (var host = new PatchHost())
            {
                var context = StartIndexOnlyContext();
                // Install size is ready once the state reaches WaitingToStartInstall.
                Assert.True(Engine.RunUntil(() => host.State == LauncherStates.WaitingToStartInstall));

                // The progress amount is the sum of the served sizes of the shared files plus the
                // English text and audio files.
                Assert.Equal(Size(host, "Game.exe", "Data/common.txt", "Data/big.bin", "Localization/English/text.txt", "Audio/English/voice.bin"),
                    context.Runner.GetProgressAmount());
                // After switching to Japanese text and Chinese audio, the same total is recomputed
                // over the new subset.
                context.CurrentBuildDefinition.UpdateCustomizedEntrySubset(new[] { "Japanese" }, new[] { "Chinese" }, false);
                Assert.Equal(Size(host, "Game.exe", "Data/common.txt", "Data/big.bin", "Localization/Japanese/text.txt", "Audio/Chinese/voice.bin"),
                    context.Runner.GetProgressAmount());
            }
        }

        [Fact]
        public void InstallSizeFailureIsReportedOnTheMainThread()
        {
            using (var host = new PatchHost())
            {
                // An address with no index makes the index-only lookup fail.
                host.Manager.CurrentInfoServerSettings.hot_patch_url = host.BaseUrl + "/nothing/";
                var context = StartIndexOnlyContext();

                Assert.True(Engine.RunUntil(() => host.State == LauncherStates.WaitingToStartInstall));
                // The state still reaches WaitingToStartInstall, and no build definition is set.
                Assert.Null(context.CurrentBuildDefinition);
            }
        }

        private static long Size(PatchHost host, params string[] files)
        {
            // Sums the byte lengths of the given files in the served 1.0.0 build.
            return files.Sum(f => new FileInfo(host.ServerFile("1.0.0", f)).Length);
        }

        // As LauncherManager builds the install-size context.
        private static UpdatingContext StartIndexOnlyContext()
        {
            var context = new UpdatingContext(new LauncherSettings(), new ProgressReporter())
            {
                Logger = new UnityConsoleLogger(),
                Serializer = new JsonSerializer()
            };
            // A Repairer step is the one step registered before InitializeForIndexOnly starts the
            // context.
            context.RegisterUpdateStep(new Repairer(context));
            context.InitializeForIndexOnly();
            return context;
        }
    }
}
