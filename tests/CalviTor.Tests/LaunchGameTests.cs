/*
 * Tests what the launcher does when it starts the game. This covers the arguments it passes, the
 * language names, where the refresh token and the EOS config go, what happens to its own window,
 * the execute bit on the game file and the main button's caption in each state. Every test
 * installs through InstallTests.Install, and the installed game writes the arguments it got into
 * game_args.txt. Some tests let the main button run the full launch with its update recheck.
 * Others use LaunchNow, which turns the recheck off so the game starts inside the click and the
 * click's printed output can be checked.
 */
using System.Diagnostics;
using System.IO;
using PBEXLauncher.Common;
using PlayEveryWare.EpicOnlineServices;
using UnityEngine;
using Xunit;

namespace CalviTor.Tests
{
    public class LaunchGameTests
    {
        [Fact]
        public void StartGameRunsTheGameWithTheLauncherArguments()
        {
            using (var scene = new LauncherScene().Start())
            {
                var game = InstallTests.Install(scene);
                // The same size and time as the installed one, so the recheck keeps it: it runs for a second.
                var exe = Path.Combine(game, "Game.exe");
                var time = File.GetLastWriteTimeUtc(exe);
                // The script sleeps a second so GameRunning can be seen, then writes its
                // arguments. Padding to 147 characters plus the newline gives 148 ASCII bytes.
                // With the old write time put back, the recheck keeps this script.
                File.WriteAllText(exe, "#!/bin/sh\nsleep 1\necho \"$@\" > \"$(dirname \"$0\")/game_args.txt\"\n".PadRight(147, '#') + "\n");
                File.SetLastWriteTimeUtc(exe, time);
                scene.Type("click settingsButton");
                scene.Type("click TabButton(Clone)#2");
                // Custom arguments typed in the settings come last, after -prod:true.
                scene.Type("type inputField -windowed -fps 60");
                scene.Type("click SettingController/panel/buttonConfirm");

                scene.Type("click mainButton");

                Assert.True(scene.RunUntilState(LauncherStates.GameRunning));
                Assert.True(scene.RunUntil(() => scene.Manager.mainButtonController.mainCaptionText.text == "Game Running"));
                Assert.False(scene.Manager.mainButtonController.mainButton.interactable);
                Assert.True(scene.RunUntilState(LauncherStates.GameExited));
                var arguments = File.ReadAllText(Path.Combine(game, "game_args.txt")).Trim();
                Assert.StartsWith("-tag:ex-release -languageText:English -languageVoice:English -indexVersion:1.0.0 ", arguments);
                Assert.EndsWith(" -prod:true -windowed -fps 60", arguments);
                // The launch count kept in PlayerPrefs goes from none to 1, and the progression
                // record moves to GameLaunchAttempted.
                Assert.Equal(1, PlayerPrefs.GetInt("PK_LauncherGameLaunchCount"));
                Assert.Equal(LauncherProgressionRecord.GameLaunchAttempted, scene.Manager.Progression);
                Assert.True(scene.RunUntil(() => scene.Manager.mainButtonController.mainButton.interactable));
            }
        }

        /// <summary>
        /// Each row gives the preference text, the preference voice and the expected argument
        /// names. Names the game lacks, here German and Thai, fall back to English.
        /// </summary>
        [Theory]
        [InlineData("English", "English", "English", "English")]
        [InlineData("Chinese (Simplified)", "Chinese", "ChineseSimplified", "ChineseSimplified")]
        [InlineData("Chinese (Traditional)", "Korean", "ChineseTraditional", "Korean")]
        [InlineData("Spanish", "Japanese", "Spanish", "Japanese")]
        [InlineData("German", "Thai", "English", "English")]
        public void LanguagesAreGivenInTheGamesOwnNames(string text, string voice, string textArgument, string voiceArgument)
        {
            using (var scene = new LauncherScene().Start())
            {
                var game = InstallTests.Install(scene);
                scene.Manager.CurrentPreferences.gameLanguage = text;
                scene.Manager.CurrentPreferences.audioLanguage = voice;

                Assert.Contains($"-languageText:{textArgument} -languageVoice:{voiceArgument} -indexVersion:1.0.0", LaunchNow(scene));
                Assert.Equal(1, PlayerPrefs.GetInt("PK_LauncherGameLaunchCount"));
            }
        }

        [Fact]
        public void RefreshTokenGoesToTheGameButNotToTheLog()
        {
            using (var scene = new LauncherScene().Start())
            {
                var game = InstallTests.Install(scene);
                // RefreshToken is static and outlives the scene, so it is cleared in finally.
                EpicSettings.RefreshToken = "token-123";
                try
                {
                    var printed = LaunchNow(scene);

                    // The printed command line masks the token as ***, while the game still
                    // receives the real value.
                    Assert.Contains("-indexVersion:1.0.0 -refreshToken:*** ", printed);
                    Assert.DoesNotContain("token-123", printed);
                    // Written also needs a non-empty file, since the game may not have finished
                    // writing.
                    Assert.True(scene.RunUntil(() => Written(Path.Combine(game, "game_args.txt"))));
                    Assert.Contains("-refreshToken:token-123 ", File.ReadAllText(Path.Combine(game, "game_args.txt")));
                }
                finally
                {
                    EpicSettings.RefreshToken = null;
                }
            }
        }

        [Fact]
        public void EpicBuildPassesTheEosConfigAndKeepsTheWindowAsItIs()
        {
            using (var scene = new LauncherScene("ex-epic").Start())
            {
                var game = InstallTests.Install(scene);
                Assert.True(scene.RunUntil(() => scene.Manager.EpicLoginState == EpicLoginStates.LogInFailed));
                // Success is forced because this process has no exchange code to sign in with.
                scene.Manager.OnEpicLoginStateChanged(EpicLoginStates.LogInSucceeded);
                EOSManager.Instance.eosConfigText = "eos-config-1";

                var printed = LaunchNow(scene);

                Assert.Contains("EOS config provided: True", printed);
                Assert.True(scene.RunUntil(() => Written(Path.Combine(game, "game_args.txt"))));
                // The EOS config is joined to -eosConfig by "#", not by a space.
                Assert.Contains(" -eosConfig#eos-config-1 ", File.ReadAllText(Path.Combine(game, "game_args.txt")));
                // On the Epic build the window is never minimized after a launch.
                Assert.DoesNotContain("Minimize", printed);
            }
        }

        [Theory]
        [InlineData(1, AfterLaunchBehaviour.CloseLauncher)]
        [InlineData(2, AfterLaunchBehaviour.MinimizeLauncher)]
        [InlineData(3, AfterLaunchBehaviour.KeepLauncherOpen)]
        public void AfterLaunchBehaviourFromThePreferencesIsApplied(int item, AfterLaunchBehaviour behaviour)
        {
            using (var scene = new LauncherScene().Start())
            {
                InstallTests.Install(scene);
                var quitting = false;
                Application.quitting += () => quitting = true;
                scene.Type("click settingsButton");
                // Toggle items 1 to 3 choose close, minimize and keep open, as the rows pair them.
                scene.Type("click ToggleItem(Clone)#" + item);
                scene.Type("click SettingController/panel/buttonConfirm");
                Assert.Equal(behaviour, scene.Manager.CurrentPreferences.afterLaunchBehaviour);

                var printed = LaunchNow(scene);

                Assert.Equal(behaviour == AfterLaunchBehaviour.CloseLauncher, quitting);
                // Closing after a launch leaves the game running.
                Assert.Equal(behaviour == AfterLaunchBehaviour.CloseLauncher, scene.Manager.DoNotForceKillGameOnQuitFlag);
                Assert.Null(GameObject.Find("MessageBox"));
                // A minimize shows up in the printed output as "state=Minimized".
                Assert.Equal(behaviour == AfterLaunchBehaviour.MinimizeLauncher, printed.Contains("state=Minimized"));
            }
        }

        [Fact]
        public void UpdateGrantsTheExecuteBitOncePerVersion()
        {
            using (var scene = new LauncherScene().Start())
            {
                var exe = Path.Combine(InstallTests.Install(scene), "Game.exe");
                // The install leaves the game file executable.
                Assert.True(Shell("test -x '" + exe + "'"));
                Shell("chmod -x '" + exe + "'");

                // Without the bit the start fails with "Unable to launch app", and the state stays
                // LaunchingGame.
                Assert.Contains("Unable to launch app", LaunchNow(scene));
                Assert.Equal(LauncherStates.LaunchingGame, scene.State);

                // Publishing 1.0.1 makes verify install a new version, which grants the bit again.
                File.WriteAllText(Path.Combine(scene.ServerData, "patch/index.json"), "{\"latest\": \"1.0.1\"}");
                scene.Manager.VerifyGameFiles();
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToLaunchGame));
                Assert.True(Shell("test -x '" + exe + "'"));
            }
        }

        [Fact]
        public void MainButtonShowsEachState()
        {
            using (var scene = new LauncherScene().Start())
            {
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                var button = scene.Manager.mainButtonController;
                // Each row is a state, whether the main button should be interactable in it, and
                // its caption.
                foreach (var (state, interactable, caption) in new[]
                         {
                             (LauncherStates.InitiatingLauncherCore, false, "Initializing"),
                             (LauncherStates.CheckingFilesForUpdate, false, "Verifying"),
                             (LauncherStates.WaitingToStartUpdate, true, "Update Game"),
                             (LauncherStates.Error, false, "Error"),
                             (LauncherStates.WaitingToLaunchGame, true, "Start Game"),
                             (LauncherStates.LaunchingGame, false, "Launching"),
                             (LauncherStates.GameRunning, false, "Game Running"),
                             (LauncherStates.GameExited, true, "Start Game"),
                             (LauncherStates.WaitingToStartInstall, true, "Install Game")
                         })
                {
                    scene.Manager.ReportState(state);
                    // The state name is the failure message, so a failing row names itself.
                    Assert.True(scene.RunUntil(() => button.mainCaptionText.text == caption && button.mainButton.interactable == interactable), state.ToString());
                }
            }
        }

        /// <summary>
        /// The main button without the recheck: the game starts within the click; returns what it printed.
        /// </summary>
        private static string LaunchNow(LauncherScene scene)
        {
            // The recheck stays off for the rest of the scene, so later clicks launch at once too.
            scene.Manager.alwaysRecheckUpdateUponGameLaunch = false;
            Assert.True(scene.RunUntil(() => scene.Manager.mainButtonController.mainButton.interactable));
            return scene.Type("click mainButton");
        }

        private static bool Written(string path) => File.Exists(path) && new FileInfo(path).Length > 0;

        private static bool Shell(string command)
        {
            // The command sits inside double quotes for sh -c, so callers quote paths with single
            // quotes. Success means exit code 0.
            using (var process = Process.Start(new ProcessStartInfo("sh", "-c \"" + command + "\"") { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }
    }
}
