using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using CalviTor.Patch.Core.Client.Advanced.IO.BestHttp;
using PBEXLauncher.Common;
using Scripts;
using StandInServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CalviTor.Tests
{
    public class LauncherUtilitiesTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance, so parallel instances never share persistent data or
        /// the hashed archive file.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "utilities-tests-" + Guid.NewGuid().ToString("N"));

        public LauncherUtilitiesTests()
        {
            Engine.Reset();
            // Reset must come before Initialize so objects from an earlier test are gone before
            // the data and persistent paths are set.
            Engine.Initialize(Path.Combine(LauncherScene.Repo, "001_CalviTor"), Path.Combine(_folder, "persistent"));
        }

        public void Dispose()
        {
            Engine.Reset();
            // The folder may never have been created, because only the hash test and the engine's
            // persistent writes put anything there.
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public void SettingsPanelTweensInAndOut()
        {
            SettingsPanel panel = MakeSettingsPanel();

            // IsVisible turns true as soon as Show returns, while the fade and scale tween still
            // need frames, which is why the next check polls for up to 5.
            panel.Show(new LauncherPreferences { gameLanguage = "English", audioLanguage = "English" });
            Assert.True(panel.IsVisible);
            Assert.True(Engine.RunUntil(() => panel.panelGroup.alpha == 1 && panel.panel.transform.localScale.x == 1, 5));

            panel.Hide();
            // Hiding ends by deactivating both the backdrop and the panel once the tween has
            // finished, not straight away.
            Assert.True(Engine.RunUntil(() => !panel.bg.activeSelf && !panel.panel.activeSelf, 5));
        }

        [Fact]
        public void CancelledGameLanguageChangePutsTheDropdownBack()
        {
            SettingsPanel panel = MakeSettingsPanel();
            // In GetGameLanguageList, "Japanese" is at index 3 (English 0, Chinese (Simplified) 1,
            // Chinese (Traditional) 2). In GetAudioLanguageList, "Chinese" is at index 1.
            panel.Show(new LauncherPreferences { gameLanguage = "Japanese", audioLanguage = "Chinese" });
            Assert.Equal(3, panel.gameLanguageDropdown.value);
            Assert.Equal("简体中文", panel.gameLanguageDropdown.options[1].text);
            Assert.Equal(1, panel.audioLanguageDropdown.value);

            // Changing the game language asks for confirmation, and MessageBox/Button2 is the
            // button this test treats as cancel.
            Engine.Execute("select GameLanguage 1");
            Assert.NotNull(GameObject.Find("MessageBox"));
            Engine.Execute("click MessageBox/Button2");

            // After the cancel the dropdown is back on Japanese (3), not on the index that was
            // just selected.
            Assert.Equal(3, panel.gameLanguageDropdown.value);
        }

        [Fact]
        public void DispatcherRunsActionsFromAnyThreadOnTheMainThreadInOrder()
        {
            var host = new GameObject("Dispatcher");
            // The host stays inactive while the worker queues actions, so nothing can drain the
            // queue before all five are in.
            host.SetActive(false);
            var dispatcher = host.AddComponent<Dispatcher>();
            int mainThread = Thread.CurrentThread.ManagedThreadId;
            var ran = new List<int>();
            var worker = new Thread(() =>
            {
                for (int i = 0; i < 5; i++)
                {
                    int n = i;
                    // Invoke is called from the worker thread. Each action asserts it runs on the
                    // test's own thread, so an action run on the worker would fail there.
                    dispatcher.Invoke(() =>
                    {
                        Assert.Equal(mainThread, Thread.CurrentThread.ManagedThreadId);
                        if (n == 2)
                        {
                            throw new InvalidOperationException("one failing action");
                        }
                        ran.Add(n);
                    });
                }
            });
            worker.Start();
            // Join makes sure all five actions are queued before the component gets its first
            // frame.
            worker.Join();

            // Queued before the component's first frame; a failing action does not stop the rest.
            host.SetActive(true);
            Engine.Step();
            // Action 2 throws, so it adds nothing, while 0, 1, 3 and 4 still run in the order they
            // were queued.
            Assert.Equal(new[] { 0, 1, 3, 4 }, ran);
        }

        [Fact]
        public void SettingsSchemeNamesOnlySettingControllerMethods()
        {
            // The scheme is loaded from Resources at the path the controller itself uses, so a
            // moved asset fails here.
            SettingUIScheme scheme = Resources.Load<SettingUIScheme>(SettingController.SETTINGS_SCHEME_PATH);

            Assert.Equal(3, scheme.TotalCategoryCount);
            foreach (SettingMeta meta in scheme.metaList)
            {
                Assert.NotNull(meta.labelKeys);
                Assert.NotNull(meta.paramKeys);
                foreach (string method in meta.methodNames)
                {
                    // GetMethod(string) finds public methods only, so every name in the scheme
                    // must be a public SettingController method. The method name is used as the
                    // failure message.
                    Assert.True(typeof(SettingController).GetMethod(method) != null, method);
                }
            }
        }

        [Theory]
        [InlineData(1610612736L, 2, "1.50 GB")]
        [InlineData(0L, 2, "0.00 B")]
        [InlineData(1023L, 0, "1023 B")]
        [InlineData(1536L, 1, "1.5 KB")]
        [InlineData(5242880L, 2, "5.00 MB")]
        public void SizeTextUsesBinaryUnits(long bytes, int decimals, string text)
        {
            Assert.Equal(text, LauncherUtilities.GetFileSizeStringWithSuffix(bytes, decimals));
        }

        [Fact]
        public void LanguageListsAreTheOnesTheGameArgumentsMap()
        {
            // Order matters, because the dropdowns store indexes into these lists.
            Assert.Equal(new[] { "English", "Chinese (Simplified)", "Chinese (Traditional)", "Japanese", "Korean", "Vietnamese", "Thai", "Spanish" },
                LauncherUtilities.GetGameLanguageList());
            Assert.Equal(new[] { "English", "Chinese", "Japanese", "Korean" }, LauncherUtilities.GetAudioLanguageList());
        }

        [Theory]
        [InlineData("English", "English")]
        [InlineData("Chinese", "中文")]
        [InlineData("Chinese (Traditional)", "繁體中文")]
        [InlineData("Klingon", "Klingon")]
        public void LanguageNamesAreShownInTheirOwnLanguage(string language, string name)
        {
            Assert.Equal(name, LauncherUtilities.GetI2LanguageStringLocalizedName(language));
        }

        [Theory]
        [InlineData("http://127.0.0.1:8765/launcher")]
        [InlineData("http://127.0.0.1:8765/launcher/")]
        public void UriAppendJoinsWithOneSlash(string root)
        {
            // Append gives exactly one slash between the root and the file name, whether or not
            // the root already ends in one.
            Assert.Equal("http://127.0.0.1:8765/launcher/launcher_index.json", new Uri(root).Append("launcher_index.json").ToString());
        }

        [Fact]
        public void ArchiveHashIsLowerCaseSha256Hex()
        {
            Directory.CreateDirectory(_folder);
            string file = Path.Combine(_folder, "archive.7z");
            File.WriteAllText(file, "abc");

            // The expected value is the SHA-256 of the three bytes written above, in lowercase hex
            // with no separators.
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", LauncherUtilities.GetSha256HashForFile(file));
        }

        /// <summary>
        /// Builds the minimal object tree SettingsPanel needs, with every serialized reference
        /// assigned by hand.
        /// </summary>
        private static SettingsPanel MakeSettingsPanel()
        {
            var root = new GameObject("SettingsPanel");
            // The root stays inactive until every field is assigned, so the panel's activation
            // callbacks see a fully wired object.
            root.SetActive(false);
            SettingsPanel panel = root.AddComponent<SettingsPanel>();
            panel.bg = Make("bg", root.transform);
            panel.panel = Make("panel", root.transform);
            panel.panelGroup = panel.panel.AddComponent<CanvasGroup>();
            panel.buttonConfirm = Make("Confirm", panel.panel.transform).AddComponent<Button>();
            panel.buttonValidateGameFiles = Make("ValidateGameFiles", panel.panel.transform).AddComponent<Button>();
            panel.launcherApplicationLanguageDropdown = Make("LauncherLanguage", panel.panel.transform).AddComponent<Dropdown>();
            panel.gameLanguageDropdown = Make("GameLanguage", panel.panel.transform).AddComponent<Dropdown>();
            panel.audioLanguageDropdown = Make("AudioLanguage", panel.panel.transform).AddComponent<Dropdown>();
            panel.additionalArgumentsInputField = Make("AdditionalArguments", panel.panel.transform).AddComponent<InputField>();
            panel.keepLauncherOpenToggle = Make("KeepLauncherOpen", panel.panel.transform).AddComponent<Toggle>();
            // Backdrop and panel start hidden, so Show has something to tween in from.
            panel.bg.SetActive(false);
            panel.panel.SetActive(false);
            root.SetActive(true);
            return panel;
        }

        /// <summary>
        /// Creates a named, empty GameObject under the given parent.
        /// </summary>
        private static GameObject Make(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            return go;
        }
    }
}
