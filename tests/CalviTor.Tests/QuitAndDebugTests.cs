/*
 * Drives a launcher scene through its quit confirmation, debug console commands, secret-button
 * mode, debug window and debug report. Each test checks logged console output, the dumped scene
 * text and the saved records. Most tests start the scene and run frames until the launcher settles
 * in WaitingToStartInstall before typing commands, so every command acts on that known state. The
 * helpers count open message boxes in the dump, click an object several times, wait past the 0.3 s
 * click window, and capture console output written during a call. A handler on
 * Application.quitting records whether a quit actually went through.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using IngameDebugConsole;
using UnityEngine;
using Xunit;

namespace CalviTor.Tests
{
    public class QuitAndDebugTests
    {
        // ---- quit ----

        [Fact]
        public void QuitAsksForConfirmationAndReportsTheStartAndTheQuit()
        {
            using (var scene = new LauncherScene("ex-release"))
            {
                // Logged(Func<bool>) captures everything printed while the scene starts and
                // settles, and asserts that the wait succeeded, so the startup analytics lines end
                // up in started.
                var started = Logged(() => scene.Start().RunUntilState(LauncherStates.WaitingToStartInstall));
                var quit = false;
                // The handler is attached only after startup, so only the quits typed below can
                // set the flag.
                Application.quitting += () => quit = true;

                Assert.Contains("AnalyticsService.CustomData TagRetrieved {Tag=ex-release, LauncherVersion=1.0.0, PcVersion=1.0.0, CurrentChannel=pc}", started);
                Assert.Contains("AppsflyerModule.Start YOUR_PC_APP_ID", started);
                Assert.Contains("AppsflyerModule.LogEvent firstopen_launcher", started);

                // Typing quit only opens the confirmation box, so the flag must still be false
                // until Button1 confirms.
                scene.Type("quit");
                Assert.Contains("Message | Text \"Exit the launcher?\"", scene.Dump());
                Assert.False(quit);

                // Confirming is what logs ManualQuitLauncher, carrying the state at quit time:
                // NotStarted progression, WaitingToStartInstall and zero download progress.
                var confirmed = scene.Type("click Button1");
                Assert.True(quit);
                Assert.Contains("AnalyticsService.CustomData ManualQuitLauncher {LauncherVersion=1.0.0, TargetVersion=1.0.0, Tag=ex-release, " +
                                "LauncherProgressionRecord=NotStarted, LauncherStatus=WaitingToStartInstall, CurrentDownloadProgress=0}", confirmed);
            }
        }

        [Fact]
        public void QuitConfirmationBranches()
        {
            using (var scene = new LauncherScene("ex-release").Start())
            {
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                var quit = false;
                Application.quitting += () => quit = true;

                // The long warning only while files are checked or downloaded; the exit button asks the same way.
                foreach (var state in new[] { LauncherStates.DownloadingFiles, LauncherStates.CheckingFilesForUpdate, LauncherStates.WaitingToLaunchGame })
                {
                    // ReportState sets the state directly without running any download, so each
                    // branch of the message choice can be reached in turn.
                    scene.Manager.ReportState(state);
                    scene.Type("click exitButton");
                    var box = scene.Dump();
                    // DownloadingFiles and CheckingFilesForUpdate get the download warning, and
                    // WaitingToLaunchGame gets the plain question.
                    Assert.Contains(state == LauncherStates.WaitingToLaunchGame
                        ? "Message | Text \"Exit the launcher?\""
                        : "Message | Text \"A download is in progress. Exiting the launcher will stop it. Exit anyway?\"", box);
                    // A second request while the box is open opens no second box.
                    scene.Type("quit");
                    Assert.Equal(1, Boxes(scene));
                    // Cancel closes it, and the next request asks again.
                    scene.Type("click Button2");
                    // One frame lets the closed box leave the scene before the dump is counted
                    // again.
                    Engine.Step();
                    Assert.Equal(0, Boxes(scene));
                    Assert.False(quit);
                }

                // With ForceNoConfirmOnQuit set, quit takes effect at once: no box opens and no
                // ManualQuitLauncher event is logged.
                scene.Manager.ForceNoConfirmOnQuit = true;
                var output = scene.Type("quit");
                Assert.True(quit);
                Assert.DoesNotContain("MessageBox", output);
                Assert.DoesNotContain("ManualQuitLauncher", output);
            }
        }

        // ---- debug ----

        [Fact]
        public void ConsoleCommandsRunWhenTheTagAllowsTheConsole()
        {
            using (var scene = new LauncherScene("ex-release").Start())
            {
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                // The player folder is the parent of DataPath; opendownloadfolder opens it, which
                // the scene logs as an OpenURL line.
                var player = Path.GetDirectoryName(scene.DataPath);

                Assert.Contains("Application.OpenURL: " + player, scene.Type("type DebugConsole opendownloadfolder"));

                // The progression is first set to a value other than the default, so that
                // resetprogression has a saved PlayerPrefs key to delete.
                scene.Manager.Progression = LauncherProgressionRecord.DownloadFinished;
                scene.Type("type DebugConsole resetprogression");
                Assert.False(PlayerPrefs.HasKey("PK_LauncherProgressionRecord"));

                // An install aborted from the console stops without the retry box.
                scene.Type("click mainButton");
                // The null-conditional makes a missing buttonInstall read as not ready, so frames
                // run until the button both exists and is interactable.
                Assert.True(scene.RunUntil(() => GameObject.Find("buttonInstall")?.GetComponent<UnityEngine.UI.Button>().interactable == true));
                scene.Type("click buttonInstall");
                scene.Type("type DebugConsole abort");
                // After abort the launcher falls back to WaitingToStartUpdate, and a box count of
                // zero shows that no retry box opened.
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartUpdate));
                Assert.Equal(0, Boxes(scene));

                // resetpath clears the root path both in memory and in preferences.es3 under the
                // persistent path.
                scene.Type("type DebugConsole resetpath");
                Assert.Equal("", scene.Manager.CurrentRootPath);
                Assert.Contains("\"rootPath\": \"\"", File.ReadAllText(Path.Combine(scene.PersistentPath, "preferences.es3")));
            }
        }

        [Fact]
        public void ConsoleIsDisabledWithoutAllowConsole()
        {
            // The console's switch is static in the stand-in: a fresh player starts with it off.
            DebugLogManager.EnableKeyboardShortCut = false;
            // The ex-epic tag does not allow the console, so resetpath is refused with a log line
            // and the root path stays as it was.
            using (var scene = new LauncherScene("ex-epic").Start())
            {
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                var root = scene.Manager.CurrentRootPath;

                Assert.Contains("Debug console is disabled: resetpath ignored", scene.Type("type DebugConsole resetpath"));
                Assert.Equal(root, scene.Manager.CurrentRootPath);
            }
        }

        [Fact]
        public void QuickClicksOnTheSecretButtonToggleTheSecretMode()
        {
            using (var scene = new LauncherScene("ex-release").Start())
            {
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                // The pause puts more than 0.3 s after any earlier click, so the first burst
                // starts a fresh count.
                Pause(scene);

                // The first click of a burst only starts the count: five more within 0.3 s each toggle.
                Click(scene, "secretButton", 5);
                // Five clicks are one starting click plus four counted ones, which is one short of
                // a toggle.
                Assert.False(scene.Manager.IsSecretMode);
                Click(scene, "secretButton", 1);
                Assert.True(scene.Manager.IsSecretMode);

                // A pause of more than 0.3 s starts the count again.
                Pause(scene);
                // Four clicks, a pause that resets the count, then four more: neither burst
                // reaches its sixth click. The two clicks after that make six in the second burst,
                // which turns the mode off.
                Click(scene, "secretButton", 4);
                Pause(scene);
                Click(scene, "secretButton", 4);
                Assert.True(scene.Manager.IsSecretMode);
                Click(scene, "secretButton", 2);
                Assert.False(scene.Manager.IsSecretMode);
            }
        }

        [Fact]
        public void SecretModeShowsThePatchLogAndTheWholeBuildsProgress()
        {
            using (var scene = new LauncherScene("ex-release").Start())
            {
                var game = InstallTests.Install(scene);
                Pause(scene);
                // Six quick clicks turn secret mode on before the repair. The size progress then
                // covers the whole build, 1.30 MB, and tempMsg shows the patch log's completion
                // line.
                Click(scene, "secretButton", 6);
                Assert.Equal("(1.30 MB/1.30 MB)", RepairCommonFile(scene, game));
                Assert.True(scene.RunUntil(() => scene.Manager.tempMsg.text.StartsWith("[Patch] ===> [Game updating] process COMPLETED! <===")));

                Pause(scene);
                // Six more clicks turn the mode off again. The progress now covers only the
                // repaired 32-byte file, and the message is the plain finished text.
                Click(scene, "secretButton", 6);
                Assert.Equal("(32.00 B/32.00 B)", RepairCommonFile(scene, game));
                Assert.True(scene.RunUntil(() => scene.Manager.tempMsg.text == "更新完毕，为启动游戏做必要的准备"));
                // After a further pause the text is unchanged, showing that no later frame
                // overwrote the finished message.
                Pause(scene);
                Assert.Equal("更新完毕，为启动游戏做必要的准备", scene.Manager.tempMsg.text);
            }
        }

        [Fact]
        public void DebugWindowShowsTheStateAndItsButtonsResetTheRecords()
        {
            using (var scene = new LauncherScene("ex-release"))
            {
                Assert.True(scene.Start().RunUntilState(LauncherStates.WaitingToStartInstall));
                // Before showExtraDebugInfo is set, the dump has no [GUI] window and no
                // debugMessageGroup.
                var hidden = scene.Dump();
                Assert.DoesNotContain("[GUI]", hidden);
                Assert.DoesNotContain("debugMessageGroup", hidden);

                // The scene's "show extra debug info" switch.
                scene.Manager.showExtraDebugInfo = true;
                scene.Manager.Progression = LauncherProgressionRecord.DownloadFinished;
                // One frame is stepped so the window is drawn with the new progression; its labels
                // show up as [GUI] lines in the dump.
                Engine.Step();
                var window = scene.Dump();
                Assert.Contains("[GUI] window DebugWindow", window);
                Assert.Contains("[GUI]   label Launcher App Progression Record: DownloadFinished", window);
                Assert.Contains("[GUI]   label Launcher Current State: WaitingToStartInstall", window);
                Assert.Contains("[GUI]   label Current root path: " + Path.GetDirectoryName(scene.DataPath), window);
                Assert.Contains("debugMessageGroup", window);

                // The window's buttons are clicked by their label text, and a frame step then lets
                // both deletions take effect before the checks.
                scene.Type("click Delete Progression Record");
                scene.Type("click Delete Selected Root Path Record");
                Engine.Step();
                Assert.False(PlayerPrefs.HasKey("PK_LauncherProgressionRecord"));
                Assert.Equal("", scene.Manager.CurrentRootPath);
            }
        }

        [Fact]
        public void DebugPanelWritesTheDebugReport()
        {
            // Environment.CurrentDirectory applies to the whole process, so it is restored in
            // finally even when an assert throws.
            var saved = Environment.CurrentDirectory;
            using (var scene = new LauncherScene("ex-release").Start())
            {
                try
                {
                    // The report goes to the player's working folder.
                    Environment.CurrentDirectory = scene.Folder;
                    Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));

                    scene.Type("click debugButton");
                    scene.Type("click generateDebugReport");

                    // The report is written relative to the working directory, which was set to
                    // scene.Folder above.
                    var report = File.ReadAllText(Path.Combine(scene.Folder, "debug_report_launcher.txt"));
                    Assert.StartsWith("===================== START DEBUG REPORT", report);
                    Assert.Contains("Launcher version: 1.0.0", report);
                    Assert.Contains("AppDataPath: " + scene.PersistentPath, report);
                }
                finally
                {
                    Environment.CurrentDirectory = saved;
                }
            }
        }

        /// <summary>
        /// Verifies the game files with Data/common.txt (32 bytes) missing; returns the size progress
        /// the main button was given.
        /// </summary>
        private static string RepairCommonFile(LauncherScene scene, string game)
        {
            var common = Path.Combine(game, "Data/common.txt");
            File.Delete(common);
            // Opens the context menu and selects entry 1 of mainContextDropdown, which starts the
            // check that restores the deleted file.
            scene.Type("click contextButton");
            scene.Type("select mainContextDropdown 1");
            // Waits for both conditions: the file is back and the launcher is ready to launch
            // again.
            Assert.True(scene.RunUntil(() => File.Exists(common) && scene.State == LauncherStates.WaitingToLaunchGame));
            // _infoFileSizeProgress is a private instance field read by reflection. If it is
            // renamed, GetField returns null and this call throws.
            return (string) typeof(MainButtonController).GetField("_infoFileSizeProgress", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(scene.Manager.mainButtonController);
        }

        /// <summary>
        /// Multiline lets ^ and $ match each line of the dump; only lines that are exactly two
        /// spaces and MessageBox are counted.
        /// </summary>
        private static int Boxes(LauncherScene scene) => Regex.Matches(scene.Dump(), @"^  MessageBox$", RegexOptions.Multiline).Count;

        private static void Click(LauncherScene scene, string name, int times)
        {
            for (var i = 0; i < times; i++)
                scene.Type("click " + name);
        }

        private static void Pause(LauncherScene scene)
        {
            // Frames run until Time.time has advanced more than 0.35 s, which is 0.05 s past the
            // 0.3 s click window.
            var start = Time.time;
            scene.RunUntil(() => Time.time - start > 0.35f);
        }

        /// <summary>What the launcher logged while run ran.</summary>
        private static string Logged(Action run)
        {
            // The previous writer is kept and restored in finally, so a throwing run never leaves
            // Console redirected.
            var saved = Console.Out;
            var log = new StringWriter();
            // The synchronized wrapper lets writes from several threads go into the one
            // StringWriter.
            Console.SetOut(TextWriter.Synchronized(log));
            try
            {
                run();
            }
            finally
            {
                Console.SetOut(saved);
            }
            return log.ToString();
        }

        private static string Logged(Func<bool> run)
        {
            var done = false;
            // The bool is assigned inside the closure and asserted only after output is restored,
            // so a failed wait still leaves Console intact.
            var log = Logged(() => { done = run(); });
            Assert.True(done);
            return log;
        }
    }
}
