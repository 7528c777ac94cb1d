/*
 * Checks the launcher's self-update against archives of random bytes, each published with a JSON
 * version entry in the scene's server copy. The cases cover major, build and minor versions,
 * missing or unreachable versions, wrong hashes and already cached archives. The constructor and
 * Dispose both delete the staging root, so no cached archive or staged PreLauncher carries over
 * between tests. Assertions read the updater's hint and button text, the cache folder, the server
 * log, PlayerPrefs and, for major updates, the arguments recorded by a shell script placed where
 * the PreLauncher is expected.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using UnityEngine;
using Xunit;

namespace CalviTor.Tests
{
    /// <summary>
    /// The launcher's self-update (PreLauncherManager) against the scene's server copy. The archives
    /// are random bytes: the launcher only downloads them and checks their size and hash.
    /// </summary>
    public class SelfUpdateTests : IDisposable
    {
        /// <summary>
        /// The cache lies under the staging root, so Clean removes it together with the staged
        /// PreLauncher copy.
        /// </summary>
        static string Cache => Path.Combine(PreLauncherManager.StagingRoot, PreLauncherManager.CacheDirectoryName);

        public SelfUpdateTests() => Clean();

        public void Dispose() => Clean();

        static void Clean()
        {
            if (Directory.Exists(PreLauncherManager.StagingRoot))
                Directory.Delete(PreLauncherManager.StagingRoot, true);
        }

        // Writes the archive and its version entry into the server copy; returns the archive's bytes.
        static byte[] Publish(LauncherScene scene, string version, string hash = null)
        {
            // The bytes are seeded from version.GetHashCode(), and string hash codes can differ
            // between processes in .NET Core. Tests therefore always compare against the returned
            // array, never against fixed bytes.
            var bytes = new byte[300000];
            new System.Random(version.GetHashCode()).NextBytes(bytes);
            File.WriteAllBytes(Path.Combine(scene.ServerData, "launcher", $"CalviTor_v{version}.7z"), bytes);
            // A null hash means the real SHA-256 of the bytes; passing any other hash makes the
            // entry disagree with its archive.
            hash = hash ?? Sha256(bytes);
            // The entry file name comes from GetVersionEntryJsonFileName; the size is written as a
            // string, alongside the archive's name, version and hash.
            File.WriteAllText(Path.Combine(scene.ServerData, "launcher", PreLauncherManager.GetVersionEntryJsonFileName(version)),
                $"{{\"fileName\": \"CalviTor_v{version}.7z\", \"version\": \"{version}\", \"hash\": \"{hash}\", \"size\": \"{bytes.Length}\", \"date\": \"2026-01-01\"}}");
            return bytes;
        }

        static string Sha256(byte[] bytes)
        {
            // Returns the digest as lowercase hex without dashes, 64 characters, the form the
            // version entries carry.
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
        }

        static VersionUpdaterControl Updater(LauncherScene scene) => scene.Scene.GetComponentInChildren<VersionUpdaterControl>();

        /// <summary>
        /// Hint changes arrive over later frames, so HintIs runs frames until the text matches,
        /// passing 20 to RunUntil as its limit.
        /// </summary>
        static bool HintIs(LauncherScene scene, string hint) => scene.RunUntil(() => Updater(scene).hintText.text == hint, 20);

        [Fact]
        public void NewerMajorIsDownloadedCheckedAndHandedToThePreLauncher()
        {
            using (var scene = new LauncherScene("ex-major"))
            {
                var archive = Publish(scene, "2.0.0");
                // Stand-in for the bundled PreLauncher: the real one would end this (the test) process.
                // This one only records the arguments it was started with.
                var player = Path.GetDirectoryName(scene.DataPath);
                var arguments = Path.Combine(scene.Folder, "prelauncher-args.txt");
                Directory.CreateDirectory(Path.Combine(player, "PreLauncher"));
                var preLauncher = Path.Combine(player, "PreLauncher", "PreLauncher.exe");
                // The script prints each argument on its own line, and chmod below makes it
                // executable.
                File.WriteAllText(preLauncher, $"#!/bin/sh\nprintf '%s\\n' \"$@\" > '{arguments}'\n");
                Process.Start("chmod", $"+x \"{preLauncher}\"").WaitForExit();
                scene.Start();

                // Shell redirection creates the file before printf writes to it, so waiting for
                // the -lang: text avoids reading an empty or half-written file.
                Assert.True(scene.RunUntil(() => File.Exists(arguments) && File.ReadAllText(arguments).Contains("-lang:")));
                Assert.Equal(archive, File.ReadAllBytes(Path.Combine(Cache, "CalviTor_v2.0.0.7z")));
                var cached = JsonUtility.FromJson<VersionIndex>(File.ReadAllText(Path.Combine(Cache, "cached_version.info"))).GetLatestVersion();
                // The cache info is a VersionIndex whose latest entry must carry the published
                // version and the archive's real hash.
                Assert.Equal(("2.0.0", Sha256(archive)), (cached.version, cached.hash));
                // The PreLauncher is run from a copy under the staging root, not from the player
                // folder.
                Assert.True(File.Exists(Path.Combine(PreLauncherManager.StagingRoot, "PreLauncher", "PreLauncher.exe")));
                var lines = File.ReadAllLines(arguments);
                // The first six arguments come in a fixed order: process id, editor flag, launcher
                // root, exe name, archive path and language.
                Assert.Equal(new[]
                {
                    "-pid:" + Process.GetCurrentProcess().Id, "-isUnityEditor:False", "-launcherRoot:" + player,
                    "-launcherExeName:CalviTor.exe", "-archivePath:" + Path.Combine(Cache, "CalviTor_v2.0.0.7z"), "-lang:English",
                }, lines.Take(6));
                // Then the launcher's own arguments, as they were given, without its own path.
                Assert.Equal(Environment.GetCommandLineArgs().Skip(1), lines.Skip(6));
                // The quitting UI is shown, and the state never moves past FetchingRemoteConfig.
                Assert.True(scene.Manager.preLauncher.quittingUI.activeSelf);
                // A Major update never lets the launcher go on to the install.
                Assert.Equal(LauncherStates.FetchingRemoteConfig, scene.State);
            }
        }

        [Fact]
        public void BuildUpdateIsOfferedByTheButtonWhichDownloadsItForARestart()
        {
            using (var scene = new LauncherScene("ex-build"))
            {
                var archive = Publish(scene, "1.0.1");
                scene.Start();
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                // A build update opens no box; the hint and the button offer Download instead.
                Assert.True(HintIs(scene, "A new launcher version is available. Press Download to get it."));
                Assert.Equal("Download", Updater(scene).updateButtonText.text);

                scene.Type("click VersionUpdaterControl/updateButton");

                Assert.True(HintIs(scene, "Update downloaded. Press Restart to install it."));
                Assert.Equal("Restart", Updater(scene).updateButtonText.text);
                Assert.Equal(archive, File.ReadAllBytes(Path.Combine(Cache, "CalviTor_v1.0.1.7z")));
                Assert.Contains("\"version\": \"1.0.1\"", File.ReadAllText(Path.Combine(Cache, "cached_version.info")));

                // A PreLauncher that does not start (as when the elevation prompt is declined)
                // leaves the launcher open, and Restart tries again.
                var preLauncher = Path.Combine(Path.GetDirectoryName(scene.DataPath), "PreLauncher", "PreLauncher.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(preLauncher));
                // The script is not made executable yet, so starting it fails and the quitting UI
                // stays hidden. After chmod, a second click runs the staged copy, which touches a
                // .started file beside itself under the staging root.
                File.WriteAllText(preLauncher, "#!/bin/sh\ntouch \"$0.started\"\n");
                scene.Type("click VersionUpdaterControl/updateButton");
                Assert.False(scene.Manager.preLauncher.quittingUI.activeSelf);
                Process.Start("chmod", $"+x \"{preLauncher}\"").WaitForExit();
                scene.Type("click VersionUpdaterControl/updateButton");
                Assert.True(scene.RunUntil(() => File.Exists(Path.Combine(PreLauncherManager.StagingRoot, "PreLauncher", "PreLauncher.exe.started")), 10));
            }
        }

        [Fact]
        public void MinorPromptsAndNotNowIsRememberedWhileTheLauncherGoesOn()
        {
            using (var scene = new LauncherScene("ex-minor"))
            {
                Publish(scene, "1.1.0");
                scene.Start();
                Assert.True(scene.RunUntil(() => scene.Dump().Contains("Message | Text \"Launcher update update available, update now?\"")));

                // Button2 of the minor update box declines the update, and the launcher goes on to
                // the install.
                scene.Type("click MessageBox/Button2");

                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                // The declined version is saved under PK_DeclinedUpdateVersion, while the hint
                // still offers the download.
                Assert.Equal("1.1.0", PlayerPrefs.GetString("PK_DeclinedUpdateVersion"));
                Assert.True(HintIs(scene, "A new launcher version is available. Press Download to get it."));
            }
        }

        [Theory]
        [InlineData("1.1.0", false)]
        [InlineData("1.0.9", true)]
        public void OnlyTheDeclinedMinorVersionIsNotAskedAgain(string declined, bool asked)
        {
            using (var scene = new LauncherScene("ex-minor"))
            {
                Publish(scene, "1.1.0");
                // Stored before start: 1.1.0 equals the published version, so the box is skipped;
                // 1.0.9 differs, so the box is shown.
                PlayerPrefs.SetString("PK_DeclinedUpdateVersion", declined);
                scene.Start();

                // Waiting for either the box or the install state keeps a skipped prompt from
                // making the wait time out.
                Assert.True(scene.RunUntil(() => scene.Dump().Contains("update now?") || scene.State == LauncherStates.WaitingToStartInstall));
                Assert.Equal(asked, scene.Dump().Contains("update now?"));
            }
        }

        [Theory]
        [InlineData("ex-release", "The launcher is up to date.")]
        [InlineData("ex-older", "The installed launcher is newer than the published one.")]
        [InlineData("ex-missing", "Could not get the latest launcher version.")]
        public void NoNewerVersionGoesOnWithTheMatchingHint(string tag, string hint)
        {
            using (var scene = new LauncherScene(tag).Start())
            {
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                Assert.True(HintIs(scene, hint));
                Assert.Equal("Check for updates", Updater(scene).updateButtonText.text);
            }
        }

        [Fact]
        public void SlowFramesWhileTheVersionsAreLookedUpStillGoOnToTheInstall()
        {
            using (var scene = new LauncherScene().Start())
            {
                var tasks = typeof(PreLauncherManager).GetField("getVersionTasks", BindingFlags.Instance | BindingFlags.NonPublic);
                // The private getVersionTasks field becomes non-null once the version lookups have
                // started.
                Assert.True(scene.RunUntil(() => tasks.GetValue(scene.Manager.preLauncher) != null));
                // No frame runs while the three lookups end.
                Thread.Sleep(1000);
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
            }
        }

        [Fact]
        public void UnreachableLauncherServerCountsAsVersionNotFound()
        {
            using (var scene = new LauncherScene("ex-major"))
            {
                var info = Path.Combine(scene.ServerData, "info", "ex-major.json");
                // Replacing the server port with 1 in the launcher URL makes the requests fail,
                // which must give the same hint as a missing version.
                File.WriteAllText(info, File.ReadAllText(info).Replace(new Uri(scene.BaseUrl).Port + "/launcher/", "1/launcher/"));
                scene.Start();

                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                Assert.True(HintIs(scene, "Could not get the latest launcher version."));
            }
        }

        // An archive with another hash, or one that failed to download while no hash is checked.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DownloadedArchiveWithAnotherHashOrAFailedDownloadIsDeletedAndOfferedAgain(bool validate)
        {
            using (var scene = new LauncherScene("ex-build"))
            {
                // The entry's hash is not the archive's, so hash validation must reject the
                // downloaded file.
                Publish(scene, "1.0.1", hash: new string('0', 64));
                // Without validation, deleting the archive on the server makes the download itself
                // fail.
                if (!validate)
                    File.Delete(Path.Combine(scene.ServerData, "launcher", "CalviTor_v1.0.1.7z"));
                // Passing true finds the component even while it is inactive; the flag must be set
                // before Start runs the check.
                scene.Scene.GetComponentInChildren<PreLauncherManager>(true).validateCachedArchiveHash = validate;
                scene.Start();
                Assert.True(HintIs(scene, "A new launcher version is available. Press Download to get it."));

                scene.Type("click VersionUpdaterControl/updateButton");

                // The server log shows that the archive was requested, and the button becomes
                // interactable again once the failure is handled.
                Assert.True(scene.RunUntil(() => scene.ServerLog.Contains("CalviTor_v1.0.1.7z") && Updater(scene).updateButton.interactable));
                Assert.Equal("Download", Updater(scene).updateButtonText.text);
                // Both the archive and the cache info are removed, so the next press downloads
                // again.
                Assert.False(File.Exists(Path.Combine(Cache, "CalviTor_v1.0.1.7z")));
                Assert.False(File.Exists(Path.Combine(Cache, "cached_version.info")));
            }
        }

        [Theory]
        [InlineData(true, "Update downloaded. Press Restart to install it.")]
        [InlineData(false, "A new launcher version is available. Press Download to get it.")]
        public void CachedArchiveIsUsedOnlyWhenItsHashMatches(bool intact, string hint)
        {
            using (var scene = new LauncherScene("ex-build"))
            {
                var archive = Publish(scene, "1.0.1");
                Directory.CreateDirectory(Cache);
                // Wraps the published entry in a versions array, the same shape the launcher
                // itself writes to cached_version.info.
                File.WriteAllText(Path.Combine(Cache, "cached_version.info"),
                    "{\"versions\": [" + File.ReadAllText(Path.Combine(scene.ServerData, "launcher", "launcher_v1.0.1_full.json")) + "]}");
                if (!intact)
                    archive[100] ^= 0xFF;
                File.WriteAllBytes(Path.Combine(Cache, "CalviTor_v1.0.1.7z"), archive);
                scene.Start();

                Assert.True(HintIs(scene, hint));
                // A matching archive is kept and a damaged one deleted; in neither case is the
                // archive fetched from the server at startup.
                Assert.Equal(intact, File.Exists(Path.Combine(Cache, "CalviTor_v1.0.1.7z")));
                Assert.DoesNotContain("CalviTor_v1.0.1.7z", scene.ServerLog);
            }
        }
    }
}
