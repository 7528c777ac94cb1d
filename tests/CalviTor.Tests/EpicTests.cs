/*
 * Covers the launcher's Epic channel: signing in with an exchange code, what a launch does when
 * the sign-in failed or has not ended yet, and how an expired refresh token and a rejected sign-in
 * are handled. The first test runs the built launcher as its own mono process. It drives that
 * process by writing console commands to its standard input and reads its standard output. The
 * other tests drive a LauncherScene inside this process. They step it with RunUntil and call the
 * manager's sign-in callbacks directly to force each login state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;
using PlayEveryWare.EpicOnlineServices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CalviTor.Tests
{
    public class EpicTests
    {
        // ---- the Epic channel ----

        [Fact]
        public void ExchangeCodeOnTheCommandLineSignsInAndTheGameGetsTheRefreshToken()
        {
            // The sign-in reads the process's command line, so the built launcher runs as its own process.
            using (var scene = new LauncherScene("ex-epic"))
            {
                // The built launcher is copied into the scene folder, so the game_args.txt read at
                // the end can only come from this run.
                var player = Path.Combine(scene.Folder, "epic-player");
                LauncherScene.CopyFolder(Path.Combine(LauncherScene.Repo, "examples/LauncherHost/bin/Debug/net48"), player);
                // The exchange code arrives as -AUTH_PASSWORD=abc. The launcher's whole command
                // line later reappears inside the game's arguments, as the final regex checks.
                var start = new ProcessStartInfo("mono", "\"" + Path.Combine(player, "CalviTor.exe") + "\" -tag:ex-epic -AUTH_PASSWORD=abc")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                };
                // The info URL points the child at the scene's server. The config and temp
                // directories point into the scene folder, and the temp one is created up front.
                start.EnvironmentVariables["CALVITOR_INFO_URL"] = scene.BaseUrl + "/info";
                start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(scene.Folder, "config");
                start.EnvironmentVariables["TMPDIR"] = Path.Combine(scene.Folder, "tmp");
                Directory.CreateDirectory(Path.Combine(scene.Folder, "tmp"));
                var output = new StringBuilder();
                using (var launcher = new Process { StartInfo = start })
                {
                    // Output lines arrive on another thread, so every write to and read of the
                    // buffer takes the same lock.
                    launcher.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                    launcher.Start();
                    launcher.BeginOutputReadLine();
                    bool Printed(string text) { lock (output) return output.ToString().Contains(text); }
                    // Polls every 300 ms for up to 30 s and stops early if the launcher exits. It
                    // returns whether the text appeared, so a timeout and an early exit both fail
                    // the assert.
                    bool WaitFor(string text, Action meanwhile = null)
                    {
                        for (var end = DateTime.Now.AddSeconds(30); !Printed(text) && !launcher.HasExited && DateTime.Now < end; Thread.Sleep(300))
                            meanwhile?.Invoke();
                        return Printed(text);
                    }
                    try
                    {
                        Assert.True(WaitFor("Normal logic running..."));
                        launcher.StandardInput.WriteLine("click mainButton");
                        // A click sent before the picker's install button is ready does nothing,
                        // so the click is resent on every poll until the install begins.
                        Assert.True(WaitFor("Begin full install to path", () => launcher.StandardInput.WriteLine("click buttonInstall")));
                        Assert.True(WaitFor("Setting state to ready to launch"));
                        launcher.StandardInput.WriteLine("click mainButton");
                        // The game exits at once, and an Epic launcher then quits without asking.
                        Assert.True(launcher.WaitForExit(30000));
                    }
                    finally
                    {
                        // The launcher is killed only when an assert threw before it exited. The
                        // wait after it with no timeout also lets the redirected output finish
                        // arriving before the log is read.
                        if (!launcher.HasExited)
                            launcher.Kill();
                    }
                    launcher.WaitForExit();
                }

                var log = output.ToString();
                Assert.Contains("EOSManager.StartLoginWithLoginTypeAndToken ExchangeCode with a token", log);
                // The log only ever shows the masked token.
                Assert.Contains("-refreshToken:***", log);
                Assert.DoesNotContain("MessageBox:", log);
                var arguments = File.ReadAllText(Path.Combine(player, "game_args.txt"));
                // The game receives the real token as 64 lowercase hex characters. The regex also
                // pins the order: index version, refresh token, the launcher's own command line,
                // then -prod:true.
                Assert.True(Regex.IsMatch(arguments, @"-indexVersion:1\.0\.0 -refreshToken:[0-9a-f]{64} .*CalviTor\.exe -tag:ex-epic -AUTH_PASSWORD=abc -prod:true"), arguments);
            }
        }

        [Fact]
        public void WithoutAnExchangeCodeTheLaunchAlertsAndExits()
        {
            using (var scene = new LauncherScene("ex-epic").Start())
            {
                var quit = false;
                // Application.quitting flips this flag once the alert's button closes the
                // launcher.
                Application.quitting += () => quit = true;
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                // The sign-in at start fails quietly; the failure waits for a launch.
                Assert.True(scene.RunUntil(() => scene.Manager.EpicLoginState == EpicLoginStates.LogInFailed));
                // No box yet: a failed sign-in at start is only recorded until a launch needs it.
                Assert.Equal(0, Boxes(scene));

                scene.Type("click mainButton");
                // Install is clicked only after it turns interactable, since a click on a disabled
                // button is refused.
                Assert.True(scene.RunUntil(() => GameObject.Find("buttonInstall")?.GetComponent<Button>().interactable == true));
                scene.Type("click buttonInstall");
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToLaunchGame));
                scene.Type("click mainButton");
                Assert.True(scene.RunUntil(() => Boxes(scene) == 1));

                Assert.Contains("Message | Text \"Epic sign-in failed. Please restart the launcher from the Epic Games Launcher.\"", scene.Dump());
                // No game_args.txt next to the data folder means the game never started.
                Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(scene.DataPath), "game_args.txt")));
                // Button1 is the alert's button. Pressing it quits the launcher without printing a
                // MessageBox line.
                var output = scene.Type("click Button1");
                Assert.True(quit);
                Assert.DoesNotContain("MessageBox:", output);
            }
        }

        [Fact]
        public void LaunchBeforeTheSignInHasEndedWaitsForItBehindTheBusyScreen()
        {
            using (var scene = new LauncherScene("ex-epic").Start())
            {
                // The sign-in fails here because this process's command line carries no exchange
                // code.
                Assert.True(scene.RunUntil(() => scene.Manager.EpicLoginState == EpicLoginStates.LogInFailed));

                // A sign-in that ends while no launch waits only records its result.
                scene.Manager.OnEpicLoginStateChanged(EpicLoginStates.LogInSucceeded);
                Assert.DoesNotContain("epicLoginBusyScreen", scene.Dump());

                // After each launch the state is NotStarted: the next launch signs in again first.
                scene.Manager.OnEpicLoginStateChanged(EpicLoginStates.NotStarted);
                // LaunchGame is called directly. With the state NotStarted, it shows the busy
                // screen and starts a new sign-in instead of the game.
                scene.Manager.launcher.LaunchGame();
                Assert.Contains("epicLoginBusyScreen", scene.Dump());
                Assert.Equal(0, Boxes(scene));
                // The alert appears only after the restarted sign-in fails, within 10 s of
                // stepping.
                Assert.True(scene.RunUntil(() => Boxes(scene) == 1, 10));
                Assert.Contains("Epic sign-in failed", scene.Dump());
            }
        }

        [Fact]
        public void AnExpiredRefreshTokenSignsInAgainAndAFailedAccountLinkIsReported()
        {
            using (var scene = new LauncherScene("ex-epic").Start())
            {
                Assert.True(scene.RunUntil(() => scene.Manager.EpicLoginState == EpicLoginStates.LogInFailed));
                // A sign-in that succeeded, whose refresh token has since expired.
                EOSManager.Instance.StartLoginWithLoginTypeAndToken(LoginCredentialType.ExchangeCode, null, "abc", EpicService.Instance.StartLoginWithLoginTypeAndTokenCallback);
                // The private _token field is replaced through reflection with a token whose
                // refresh expiry is long past. LoginEpicData then cannot reuse it.
                typeof(EOSManager).GetField("_token", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(EOSManager.Instance, new Token { RefreshToken = "old", RefreshExpiresAt = "2000-01-01T00:00:00.000Z" });
                scene.Manager.OnEpicLoginStateChanged(EpicLoginStates.NotStarted);
                EpicService.Instance.LoginEpicData();
                // The exchange code is tried again; this process's command line has none.
                Assert.True(scene.RunUntil(() => scene.Manager.EpicLoginState == EpicLoginStates.LogInFailed, 5));

                scene.Manager.OnEpicLoginStateChanged(EpicLoginStates.NotStarted);
                // A callback with Result.InvalidUser must set LogInFailed at once. That is why the
                // state is checked without stepping the scene.
                EpicService.Instance.StartLoginWithLoginTypeAndTokenCallback(new LoginCallbackInfo { ResultCode = Result.InvalidUser });
                Assert.Equal(EpicLoginStates.LogInFailed, scene.Manager.EpicLoginState);
            }
        }

        /// <summary>
        /// Counts dump lines that are exactly "MessageBox" indented by two spaces, one per open
        /// box.
        /// </summary>
        private static int Boxes(LauncherScene scene) => Regex.Matches(scene.Dump(), @"^  MessageBox$", RegexOptions.Multiline).Count;
    }
}
