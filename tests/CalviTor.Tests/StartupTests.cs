/*
 * Starts the launcher scene against the test info server and checks the start-up path: the tag
 * request, the InfoServerSettings it yields, the label texts, the preferences file, and the retry
 * box shown for an unknown tag. ChannelCodes calls GetChannelDisplayCode on a scene that is never
 * started. Two tests reach InfoServer's private static lastResult, Tag and GetAsync by reflection,
 * either to age the cached answer or to fetch with no LauncherManager.Instance. Because these
 * members are static, the test that clears Instance sets it back afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using I2.Loc;
using UnityEngine;
using Xunit;

namespace CalviTor.Tests
{
    public class StartupTests
    {
        [Fact]
        public void FirstStartFetchesTheTagsSettingsAndWaitsForAnInstallPath()
        {
            // The tag passed to the scene is requested as /info/ex-release.
            using (var scene = new LauncherScene("ex-release").Start())
            {
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                Assert.Contains("GET /info/ex-release 200", scene.ServerLog);
                Assert.Equal("pc", scene.Manager.CurrentInfoServerSettings.currentChannel);
                Assert.Contains("Text \"ex-release\"", scene.Dump());
            }
        }

        [Fact]
        public void PreferencesAreCreatedAndReloadedWithTheirLanguage()
        {
            string saved;
            using (var scene = new LauncherScene().Start())
            {
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                // The first start writes the preferences file with the UI language, English.
                saved = File.ReadAllText(Path.Combine(scene.PersistentPath, "preferences.es3"));
                Assert.Contains("\"launcherApplicationLanguage\": \"English\"", saved);
            }
            try
            {
                using (var scene = new LauncherScene())
                {
                    // Every "English" in the file becomes "Japanese", and the file is written
                    // before Start reads it.
                    File.WriteAllText(Path.Combine(scene.PersistentPath, "preferences.es3"), saved.Replace("English", "Japanese"));
                    scene.Start();
                    Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                    Assert.Equal("Japanese", scene.Manager.CurrentPreferences.launcherApplicationLanguage);
                    // Polled because the caption may change only after the state has been reached.
                    Assert.True(scene.RunUntil(() => scene.Manager.mainButtonController.mainCaptionText.text == "ゲームをインストール"));
                }
            }
            finally
            {
                LocalizationManager.CurrentLanguage = "English";
            }
        }

        // The serverTag resource, else the default tag (a "-tag:" argument, which beats both, is
        // read from the process's own command line).
        [Theory]
        [InlineData("", "ex-release", "-N")]
        [InlineData("ex-older", "ex-older", "-S")]
        [InlineData("ex-missing", "ex-missing", "--")]
        public void TagComesFromTheResourceOrTheDefaultAndLabelsShowVersionTagAndChannel(string resource, string tag, string channel)
        {
            // An empty resource falls back to ex-release, and both served tags give the pc
            // channel's -N code.
            using (var scene = new LauncherScene(resource).Start())
            {
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                Assert.Contains($"GET /info/{tag} 200", scene.ServerLog);
                // The three labels show the launcher version, the tag and the channel code.
                Assert.Equal(("1.0.0", tag, channel),
                    (scene.Manager.LauncherVertionText.text, scene.Manager.TagText.text, scene.Manager.ChannelSuffixText.text));
            }
        }

        [Theory]
        [InlineData(" Epic ", "-E")]
        [InlineData("PC", "-N")]
        [InlineData("steam", "-S")]
        [InlineData("beta", "-beta")]
        [InlineData("", "--")]
        [InlineData(null, "--")]
        public void ChannelCodes(string channel, string code)
        {
            using (var scene = new LauncherScene())
            {
                // Passing true finds the manager even while it is inactive, since this scene is
                // never started.
                var manager = scene.Scene.GetComponentInChildren<LauncherManager>(true);
                manager.CurrentInfoServerSettings = new InfoServerSettings { currentChannel = channel };
                // The cases show known channels trimmed and matched regardless of case (" Epic "
                // gives -E, PC gives -N), an unknown name prefixed with a dash, and empty or null
                // giving --.
                Assert.Equal(code, manager.GetChannelDisplayCode());
            }
        }

        [Fact]
        public void InfoServerAnswerIsReusedForAMinute()
        {
            using (var scene = new LauncherScene().Start())
            {
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                // The interactable update button shows that the launcher version check has already
                // run.
                Assert.True(scene.RunUntil(() => scene.Manager.preLauncher.updateLauncherButton.interactable));
                // The launcher version check asked the info server again, within the minute.
                Assert.Contains("launcher_v1.0.0_full.json", scene.ServerLog);
                // A single GET for two uses shows that the cached answer was reused.
                Assert.Single(Regex.Matches(scene.ServerLog, "GET /info/ex-release"));

                // Backdating lastResult by a minute makes its next use fetch again; the tuple
                // pairs the time with InfoServerSettings.Instance.
                typeof(InfoServer).GetField("lastResult", BindingFlags.Static | BindingFlags.NonPublic)
                    .SetValue(null, Tuple.Create(DateTime.Now.AddMinutes(-1), InfoServerSettings.Instance));
                scene.Type("click PreLauncherManager/updateLauncherButton");

                Assert.True(scene.RunUntil(() => Regex.Matches(scene.ServerLog, "GET /info/ex-release").Count == 2));
            }
        }

        [Fact]
        public void UnknownTagShowsTheRetryBoxWhoseOkFetchesAgain()
        {
            using (var scene = new LauncherScene("nosuch").Start())
            {
                Assert.True(scene.RunUntil(() => scene.Dump().Contains("MessageBox")));
                Assert.Contains("GET /info/nosuch 404", scene.ServerLog);
                Assert.Null(scene.Manager.CurrentInfoServerSettings);
                // Still unknown: the box comes again.
                scene.Type("click MessageBox/Button1");
                // The box first closes; then the fetch fails again and a new box appears.
                Assert.True(scene.RunUntil(() => GameObject.Find("MessageBox") == null));
                Assert.True(scene.RunUntil(() => GameObject.Find("MessageBox") != null));

                // Giving the server a nosuch.json makes the next retry succeed.
                File.Copy(Path.Combine(scene.ServerData, "info", "ex-release.json"), Path.Combine(scene.ServerData, "info", "nosuch.json"));
                scene.Type("click MessageBox/Button1");

                // The start goes on as after a first-time answer.
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                Assert.Equal("pc", scene.Manager.CurrentInfoServerSettings.currentChannel);
                Assert.Contains("GET /info/nosuch 200", scene.ServerLog);
            }
        }

        [Fact]
        public void AnInfoAnswerWithoutSettingsStillStartsAndAFailedFetchWithoutTheManagerEnds()
        {
            using (var scene = new LauncherScene("empty"))
            {
                // An empty body yields no settings, yet the start still reaches
                // WaitingToStartInstall.
                File.WriteAllText(Path.Combine(scene.ServerData, "info", "empty.json"), "");
                scene.Start();
                Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                // Without settings, the launcher version hint shows its fixed failure text.
                Assert.True(scene.RunUntil(() => scene.Manager.preLauncher.updateLauncherHintText.text == "Launcher版本号获取失败"));
                Assert.Null(scene.Manager.CurrentInfoServerSettings);

                // No launcher manager, so no retry box: the fetch fails instead of never ending.
                var manager = LauncherManager.Instance;
                // Cleared so that GetAsync has no manager to show a retry box with; it is restored
                // after the wait.
                LauncherManager.Instance = null;
                // Clearing lastResult forces a real request, and the tag nosuch makes that request
                // answer 404.
                typeof(InfoServer).GetField("lastResult", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                typeof(InfoServer).GetField("Tag", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, "nosuch");
                // Called by reflection: the scripts' Task comes from a facade this project can't name.
                var fetch = (IAsyncResult)typeof(InfoServer).GetMethod("GetAsync").Invoke(null, null);
                // The returned task must complete within 10000 ms.
                Assert.True(fetch.AsyncWaitHandle.WaitOne(10000));
                LauncherManager.Instance = manager;
            }
        }
    }
}
