/*
 * Tests the install path picker and the download that follows it. This covers the size and
 * free-space readout, language and folder choice, reset, the progression record, resuming a
 * started install, the file recheck before a launch, repair, abort and the retry box. Each test
 * builds a LauncherScene and edits the files its server serves under ServerData where needed. It
 * drives the UI by typing console lines through scene.Type, then steps the scene with RunUntil or
 * RunUntilState until the expected state or widget shows. OpenPicker brings a scene to the open
 * picker, and Install brings it to an installed game; LaunchGameTests reuses Install.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace CalviTor.Tests
{
    public class InstallTests
    {
        [Fact]
        public void PathPickerInstallsTheChosenLanguagesIntoTheChosenFolder()
        {
            using (var scene = new LauncherScene().Start())
            {
                var game = Path.Combine(scene.Folder, "game");
                var picker = OpenPicker(scene);
                // The build is 1360000 bytes. 1360000 / 1024² = 1.297, shown as 1.30 MB. Free
                // space depends on the disk, so only its unit is checked.
                Assert.Equal("1.30 MB", picker.requiredSpaceText.text);
                Assert.EndsWith("B", picker.freeSpaceText.text);

                scene.Type("click BtnChangeAudioLanguage");
                // "#n" picks the n-th clone of the toggle template. After these clicks and the
                // confirm, the audio language reads 日本語, and only the Japanese voice files get
                // installed.
                scene.Type("click toggleTemplate(Clone)#1");
                scene.Type("click toggleTemplate(Clone)#3");
                scene.Type("click LanguageSelector/panel/buttonConfirm");
                Assert.Equal("日本語", picker.AudioLanguageText.text);
                scene.Type("click buttonChangePath");
                // Typing a path into FolderDialog answers the folder dialog that buttonChangePath
                // opened.
                scene.Type("type FolderDialog " + game);
                // Install turns interactable a few frames after the new folder is set, so it is
                // awaited rather than read at once.
                Assert.True(scene.RunUntil(() => picker.buttonInstall.interactable));
                scene.Type("click buttonInstall");

                Assert.True(scene.RunUntilState(LauncherStates.WaitingToLaunchGame));
                Assert.True(File.Exists(Path.Combine(game, "Data/big.bin")));
                Assert.True(File.Exists(Path.Combine(game, "Audio/Japanese/voice.bin")));
                // The English voice file is absent because only the chosen audio language is
                // downloaded.
                Assert.False(File.Exists(Path.Combine(game, "Audio/English/voice.bin")));
                Assert.Equal(game, scene.Manager.CurrentPreferences.rootPath);
                Assert.True(scene.RunUntil(() => scene.Manager.mainButtonController.mainCaptionText.text == "Start Game"));
            }
        }

        // ex-older is on the steam channel, for which no attribution module is made.
        [Fact]
        public void OnAChannelWithoutAttributionThePickerClosesAndTheGameStarts()
        {
            using (var scene = new LauncherScene("ex-older").Start())
            {
                var game = Path.Combine(scene.Folder, "game");
                var picker = OpenPicker(scene);
                scene.Type("click buttonChangePath");
                scene.Type("type FolderDialog " + game);
                Assert.True(scene.RunUntil(() => picker.buttonInstall.interactable));
                scene.Type("click buttonInstall");
                // On this channel the picker closes after the install starts.
                Assert.True(scene.RunUntil(() => !picker.panel.activeSelf));

                Assert.True(scene.RunUntil(() => scene.Manager.mainButtonController.mainCaptionText.text == "Start Game"));
                scene.Type("click mainButton");
                // game_args.txt is written only by the running game, so its appearance proves the
                // launch worked.
                Assert.True(scene.RunUntil(() => File.Exists(Path.Combine(game, "game_args.txt"))));
            }
        }

        [Fact]
        public void InstallStaysOffWhileTheBuildIsLargerThanTheFreeSpace()
        {
            using (var scene = new LauncherScene().Start())
            {
                var definition = Path.Combine(scene.ServerData, "patch/1.0.0/build.json");
                // The size is rewritten before the scene reaches the install wait, so the picker
                // reads 900000000000000 bytes. Divided by 1024⁴ that is 818.55 TB.
                File.WriteAllText(definition, File.ReadAllText(definition).Replace("\"size\": 1360000", "\"size\": 900000000000000"));
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                var picker = PathSelector.Instance;
                var red = new Color(1, 0, 0);
                // The not-enough colour is set to a known red so the test can compare the
                // free-space text against it.
                picker.freeSpaceNotEnoughColor = red;

                scene.Type("click mainButton");

                Assert.True(scene.RunUntil(() => picker.freeSpaceText.color.Equals(red)));
                Assert.Equal("818.55 TB", picker.requiredSpaceText.text);
                Assert.False(picker.buttonInstall.interactable);
                // Type reports "nothing interactable" when the named button is disabled, so the
                // click has no effect.
                Assert.Contains("nothing interactable", scene.Type("click buttonInstall"));
            }
        }

        [Fact]
        public void PickedPathSurvivesACancelledDialogAndResetGoesBackToTheDefault()
        {
            using (var scene = new LauncherScene().Start())
            {
                var game = Path.Combine(scene.Folder, "game");
                var picker = OpenPicker(scene);
                // The reset button stays hidden while the default path is in use.
                Assert.False(picker.resetPathButton.activeSelf);

                scene.Type("click buttonChangePath");
                scene.Type("type FolderDialog " + game);
                Assert.True(scene.RunUntil(() => picker.resetPathButton.activeSelf && picker.buttonInstall.interactable));
                // Opening the dialog turns Install off until the dialog is answered.
                scene.Type("click buttonChangePath");
                Assert.False(picker.buttonInstall.interactable);
                // A FolderDialog line with no path cancels the dialog. The earlier pick and the
                // Install button come back.
                scene.Type("type FolderDialog");
                Assert.Equal(game, picker.pathText.text);
                Assert.True(picker.buttonInstall.interactable);

                scene.Type("click resetPathButton");
                Assert.True(scene.RunUntil(() => !picker.resetPathButton.activeSelf));
                // Reset puts the default root path back and hides the reset button again.
                Assert.Equal(scene.Manager.DefaultRootPath, picker.pathText.text);
            }
        }

        [Fact]
        public void ProgressionRecordGoesFromNotStartedToDownloadFinished()
        {
            using (var scene = new LauncherScene().Start())
            {
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                Assert.Equal(LauncherProgressionRecord.NotStarted, scene.Manager.Progression);

                // BeginFullInstallToPath records DownloadStarted before it returns, so it is
                // checked without stepping.
                scene.Manager.BeginFullInstallToPath(Path.Combine(scene.Folder, "game"));
                Assert.Equal(LauncherProgressionRecord.DownloadStarted, scene.Manager.Progression);

                Assert.True(scene.RunUntilState(LauncherStates.WaitingToLaunchGame));
                Assert.Equal(LauncherProgressionRecord.DownloadFinished, scene.Manager.Progression);
            }
        }

        [Fact]
        public void StartedInstallGoesOnAtTheNextStartWithoutThePicker()
        {
            using (var scene = new LauncherScene())
            {
                // Stored before Start so the launcher reads it at boot. The launcher then
                // downloads into the default root path without opening the picker.
                PlayerPrefs.SetInt("PK_LauncherProgressionRecord", (int)LauncherProgressionRecord.DownloadStarted);
                scene.Start();

                Assert.True(scene.RunUntilState(LauncherStates.WaitingToLaunchGame));
                Assert.True(File.Exists(Path.Combine(scene.Manager.DefaultRootPath, "Data/big.bin")));
                Assert.False(PathSelector.Instance.panel.activeSelf);
            }
        }

        [Fact]
        public void StartGameFetchesAChangedFileAgainFirst()
        {
            using (var scene = new LauncherScene().Start())
            {
                var game = Install(scene);
                // Only this file now differs from the build, so the recheck before launch should
                // fetch exactly this one.
                File.WriteAllText(Path.Combine(game, "Data/common.txt"), "changed");
                // Server log entries before this length are skipped, so only requests made by the
                // launch are counted.
                var logged = scene.ServerLog.Length;

                scene.Type("click mainButton");

                Assert.True(scene.RunUntil(() => File.Exists(Path.Combine(game, "game_args.txt"))));
                Assert.Equal("Shared game data, version 1.0.0\n", File.ReadAllText(Path.Combine(game, "Data/common.txt")));
                // Exactly one /files/ request means only the changed file was fetched again.
                Assert.Equal(1, Count(scene.ServerLog.Substring(logged), "/files/"));
            }
        }

        [Fact]
        public void StartGameBringsAPublishedBuildAndStartsThatVersion()
        {
            using (var scene = new LauncherScene().Start())
            {
                var game = Install(scene);
                // The index now names 1.0.1. The launch's recheck finds it, downloads that build
                // and starts it.
                File.WriteAllText(Path.Combine(scene.ServerData, "patch/index.json"), "{\"latest\": \"1.0.1\"}");

                scene.Type("click mainButton");

                var arguments = Path.Combine(game, "game_args.txt");
                // The file is waited on until it is non-empty, since it can exist before the game
                // has finished writing it.
                Assert.True(scene.RunUntil(() => File.Exists(arguments) && File.ReadAllText(arguments).Length > 0));
                Assert.Contains("-indexVersion:1.0.1", File.ReadAllText(arguments));
                Assert.True(File.Exists(Path.Combine(game, "Data/new.txt")));
            }
        }

        /// <summary>
        /// Two routes to the same verify command: item 1 of the context dropdown, or the item on
        /// the second settings tab.
        /// </summary>
        [Theory]
        [InlineData("click contextButton", "select mainContextDropdown 1")]
        [InlineData("click settingsButton", "click TabButton(Clone)#2", "click ButtonItem(Clone)")]
        public void VerifyGameFilesRepairsAFileThatLooksUnchanged(params string[] lines)
        {
            using (var scene = new LauncherScene().Start())
            {
                var game = Install(scene);
                var path = Path.Combine(game, "Data/common.txt");
                var time = File.GetLastWriteTimeUtc(path);
                // The uppercase text has the same length, and the old write time is put back. A
                // size-and-time comparison sees no change, so only verify's content check can find
                // it.
                File.WriteAllText(path, "SHARED GAME DATA, VERSION 1.0.0\n");
                File.SetLastWriteTimeUtc(path, time);
                Assert.True(scene.RunUntil(() => scene.Manager.mainButtonController.contextButton.interactable));

                foreach (var line in lines)
                    scene.Type(line);

                // Verify drops the state to InitiatingLauncherCore within the click, before any
                // stepping.
                Assert.Equal(LauncherStates.InitiatingLauncherCore, scene.State);
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToLaunchGame));
                Assert.Equal("Shared game data, version 1.0.0\n", File.ReadAllText(path));
                // Verify ends in WaitingToLaunchGame without starting the game.
                Assert.False(File.Exists(Path.Combine(game, "game_args.txt")));
            }
        }

        [Fact]
        public void ConsoleAbortStopsTheDownloadWithoutTheRetryBox()
        {
            using (var scene = new LauncherScene().Start())
            {
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                scene.Manager.BeginFullInstallToPath(Path.Combine(scene.Folder, "game"));

                // Type returns what the launcher printed while handling the line.
                Assert.Contains("Debug console: abort", scene.Type("type DebugConsole abort"));

                // After an abort, the launcher waits for an update, with no retry box and no
                // partly fetched big.bin in the game folder.
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartUpdate));
                Assert.True(scene.RunUntil(() => scene.Manager.mainButtonController.mainCaptionText.text == "Update Game"));
                Assert.Null(GameObject.Find("MessageBox"));
                Assert.False(File.Exists(Path.Combine(scene.Folder, "game/Data/big.bin")));
            }
        }

        [Fact]
        public void MissingFileEndsInTheRetryBoxWhoseOkRetries()
        {
            using (var scene = new LauncherScene().Start())
            {
                var file = Path.Combine(scene.ServerData, "patch/1.0.0/files/Data/big.bin");
                // Moving the file away makes the server answer 404 for it, so the download ends in
                // Error.
                File.Move(file, file + ".away");
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                scene.Manager.BeginFullInstallToPath(Path.Combine(scene.Folder, "game"));

                Assert.True(scene.RunUntilState(LauncherStates.Error));
                Assert.Contains("/files/Data/big.bin 404", scene.ServerLog);
                Assert.True(scene.RunUntil(() => GameObject.Find("MessageBox") != null));

                File.Move(file + ".away", file);
                // The file is back before OK is pressed, so the retry that Button1 starts can
                // finish the install.
                scene.Type("click Button1");
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToLaunchGame));
                Assert.True(File.Exists(Path.Combine(scene.Folder, "game/Data/big.bin")));
            }
        }

        // A first start waits for a path: the main button opens the picker, ready once the size is known.
        private static PathSelector OpenPicker(LauncherScene scene)
        {
            Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
            scene.Type("click mainButton");
            Assert.True(scene.RunUntil(() => PathSelector.Instance.buttonInstall.interactable));
            return PathSelector.Instance;
        }

        /// <summary>
        /// A first install into a "game" folder of the scene, ready to launch.
        /// </summary>
        internal static string Install(LauncherScene scene)
        {
            var game = Path.Combine(scene.Folder, "game");
            Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
            scene.Manager.BeginFullInstallToPath(game);
            Assert.True(scene.RunUntilState(LauncherStates.WaitingToLaunchGame));
            // The state can arrive before the main button is refreshed, so the button is awaited
            // too.
            Assert.True(scene.RunUntil(() => scene.Manager.mainButtonController.mainButton.interactable));
            return game;
        }

        /// <summary>
        /// Counts every occurrence of part. The search resumes one character after each hit, so
        /// overlapping hits count: "aa" in "aaa" gives 2.
        /// </summary>
        private static int Count(string text, string part)
        {
            var count = 0;
            for (var i = text.IndexOf(part); i >= 0; i = text.IndexOf(part, i + 1))
                count++;
            return count;
        }
    }
}
