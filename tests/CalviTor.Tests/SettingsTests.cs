/*
 * Drives the launcher scene through its settings page and settings panel with typed commands, then
 * checks what ES3 stored under the preferences key and file. Each test starts a LauncherScene and
 * waits in Answered for the info-server settings before doing anything else. Answer and Tab click,
 * then step the engine once, so that destroyed objects are gone before the next Dump.
 * LocalizationManager.CurrentLanguage is static, so tests that change it set it back to English in
 * a finally block; otherwise later tests would start in another language. The round-trip test
 * writes the first scene's saved text into a fresh scene's persistent path before Start, so the
 * second start reads it.
 */
using System.IO;
using I2.Loc;
using PBEXLauncher.Common;
using UnityEngine;
using Xunit;

namespace CalviTor.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// This name is passed to ES3.Load and is also joined to scene.PersistentPath, so both
        /// reads address the same file.
        /// </summary>
        private const string PreferencesFile = "preferences.es3";
        /// <summary>
        /// The JSON cases in PreferencesAreValidatedOnLoad use this same name as their top-level
        /// property.
        /// </summary>
        private const string PreferencesKey = "tkLauncherPreferences";

        [Fact]
        public void SettingsPageSavesEachControlsPreferenceAndTheNextStartReloadsThem()
        {
            // Holds the first scene's saved text so it outlives that scene's disposal and can be
            // written into the second scene.
            string file;
            using (var scene = new LauncherScene().Start())
            {
                Answered(scene);
                scene.Type("click settingsButton");
                // The first tab's dropdown starts at value 0 over five language names.
                Assert.Contains("Dropdown value=0 options=[\"English\", \"简体中文\", \"繁體中文\", \"日本語\", \"한국어\"]", scene.Dump());
                scene.Type("click ToggleItem(Clone)#3");      // after the game starts: keep the launcher open
                scene.Type("click ToggleItem(Clone)#5");      // close button: minimize to the tray
                scene.Type("click ToggleRow(Clone)/Toggle");  // start with the system
                // Saving is not done by the clicks themselves, so the check polls, with a limit of
                // 5, for the saved message.
                Assert.True(scene.RunUntil(() => scene.Dump().Contains("preferenceSavedText | Text \"Settings saved\""), 5));

                Tab(scene, 2);
                // Index 3 of this dropdown is read back below as gameLanguage "Japanese"; Button1
                // accepts the confirmation box it raises.
                scene.Type("select DropDownRow(Clone)/Dropdown 3");
                Answer(scene, "Button1");
                // #2 addresses the second object with that path; selecting index 2 raises a
                // confirmation box like the first.
                scene.Type("select DropDownRow(Clone)/Dropdown#2 2");
                Answer(scene, "Button2");       // cancelled: the voice dropdown goes back
                Assert.Contains("Dropdown value=0 options=[\"English\", \"中文\"", scene.Dump());
                // The typed text is stored as additionalArguments exactly as typed, spaces
                // included.
                scene.Type("type inputField -windowed -fps 30");
                Assert.Contains("ButtonItem(Clone) | Button interactable=true", scene.Dump());
                Assert.Contains("RootPathControl(Clone)", scene.Dump());
                // A folder under scene.Folder is chosen as the new game root through the folder
                // dialog.
                var games = Path.Combine(scene.Folder, "games");
                scene.Type("click RootPathControl(Clone)/buttonChange");
                scene.Type("type FolderDialog " + games);
                // pathText changes only once the dialog's answer has been handled, hence the
                // polling.
                Assert.True(scene.RunUntil(() => scene.Dump().Contains("pathText | Text \"" + games + "\""), 5));
                Assert.Contains("buttonReset | Button", scene.Dump());

                Tab(scene, 3);
                Assert.Contains("valueText | Text \"1.0.0\"", scene.Dump());
                // scene.Type returns the log of the click, so the opened URL can be checked; #2 is
                // the second button item.
                Assert.Contains("Application.OpenURL: https://www.launcher-site.example/en/service.html", scene.Type("click ButtonItem(Clone)"));
                Assert.Contains("Application.OpenURL: https://www.launcher-site.example/en/policy.html", scene.Type("click ButtonItem(Clone)#2"));

                // Reads back what the clicks saved while the scene still runs: three toggles, the
                // accepted game language, the cancelled voice choice and the typed arguments.
                LauncherPreferences saved = ES3.Load<LauncherPreferences>(PreferencesKey, PreferencesFile);
                Assert.Equal(AfterLaunchBehaviour.KeepLauncherOpen, saved.afterLaunchBehaviour);
                Assert.Equal(ExitButtonBehaviour.MinimizeLauncher, saved.exitButtonBehaviour);
                Assert.True(saved.launchAtStartup);
                Assert.Equal("Japanese", saved.gameLanguage);
                Assert.Equal("English", saved.audioLanguage);
                Assert.Equal("-windowed -fps 30", saved.additionalArguments);
                // The raw text is kept rather than the parsed object, so the second start reads
                // exactly what the first wrote.
                file = File.ReadAllText(Path.Combine(scene.PersistentPath, PreferencesFile));
            }

            // This scene is not started yet: the file must be in place before Start reads
            // preferences.
            using (var scene = new LauncherScene())
            {
                // The persistent folder may not exist before a first start, so it is created
                // before writing.
                Directory.CreateDirectory(scene.PersistentPath);
                File.WriteAllText(Path.Combine(scene.PersistentPath, PreferencesFile), file);
                scene.Start();
                Answered(scene);
                scene.Type("click settingsButton");
                Tab(scene, 2);
                string dump = scene.Dump();
                // Value 3 on the game-language dropdown shows that the Japanese choice survived
                // the restart.
                Assert.Contains("Dropdown value=3 options=[\"English\", \"简体中文\"", dump);
                Assert.Contains("InputField \"-windowed -fps 30\"", dump);
                Assert.Equal(ExitButtonBehaviour.MinimizeLauncher, scene.Manager.CurrentPreferences.exitButtonBehaviour);
            }
        }

        [Fact]
        public void LauncherLanguageFromTheSettingsPanelChangesTheCaptionsAndConfirmSavesThePanel()
        {
            try
            {
                using (var scene = new LauncherScene().Start())
                {
                    // Waits for the state after the info answer, when the main caption first shows
                    // its install text.
                    Assert.True(scene.RunUntilState(LauncherStates.WaitingToStartInstall));
                    Assert.Contains("mainCaptionText | Text \"Install Game\"", scene.Dump());

                    scene.Type("click settingsPanelButton");
                    // Index 3 switches the launcher language before any confirm, as the caption
                    // check right after shows.
                    scene.Type("select launcherApplicationLanguageDropdown 3");
                    Assert.Contains("mainCaptionText | Text \"ゲームをインストール\"", scene.Dump());

                    // Each change is asked against the working copy: a cancel goes back to the
                    // accepted Korean, and the Show-time language can be chosen again.
                    scene.Type("select gameLanguageDropdown 4");
                    Answer(scene, "Button1");
                    scene.Type("select gameLanguageDropdown 3");
                    Answer(scene, "Button2");
                    // Value 4 is the choice accepted with Button1, not the cancelled 3.
                    Assert.Contains("gameLanguageDropdown | Dropdown value=4", scene.Dump());
                    // Index 0 for both the game and audio dropdowns is saved as English, English.
                    scene.Type("select gameLanguageDropdown 0");
                    Answer(scene, "Button1");
                    scene.Type("select audioLanguageDropdown 2");
                    Answer(scene, "Button1");
                    scene.Type("select audioLanguageDropdown 0");
                    Answer(scene, "Button1");
                    scene.Type("type additionalArgumentsInputField -dx12");
                    scene.Type("click keepLauncherOpenToggle");
                    // Confirm writes the panel's working values; the load below checks each one.
                    scene.Type("click SettingsPanel/panel/buttonConfirm");

                    LauncherPreferences saved = ES3.Load<LauncherPreferences>(PreferencesKey, PreferencesFile);
                    Assert.Equal("Japanese", saved.launcherApplicationLanguage);
                    Assert.Equal(("English", "English"), (saved.gameLanguage, saved.audioLanguage));
                    Assert.Equal("-dx12", saved.additionalArguments);
                    Assert.Equal(AfterLaunchBehaviour.KeepLauncherOpen, saved.afterLaunchBehaviour);
                }
            }
            finally
            {
                // Restores the static UI language that the dropdown set to Japanese.
                LocalizationManager.CurrentLanguage = "English";
            }
        }

        // Keep-open off takes the close button's choice: exit closes, minimize minimizes.
        [Theory]
        [InlineData(ExitButtonBehaviour.CloseLauncher, AfterLaunchBehaviour.CloseLauncher)]
        [InlineData(ExitButtonBehaviour.MinimizeLauncher, AfterLaunchBehaviour.MinimizeLauncher)]
        public void KeepOpenOffInTheSettingsPanelFollowsTheCloseButton(ExitButtonBehaviour closeButton, AfterLaunchBehaviour expected)
        {
            using (var scene = new LauncherScene().Start())
            {
                Answered(scene);
                // Keep-open starts on, so the single toggle click below turns it off.
                scene.Manager.SetCloseButtonBehaviour(closeButton);
                scene.Manager.SetAfterLaunchBehaviour(AfterLaunchBehaviour.KeepLauncherOpen);
                scene.Type("click settingsPanelButton");
                scene.Type("click keepLauncherOpenToggle");
                scene.Type("click SettingsPanel/panel/buttonConfirm");

                // The saved after-launch value follows the close-button choice set above:
                // CloseLauncher gives CloseLauncher and MinimizeLauncher gives MinimizeLauncher.
                Assert.Equal(expected, ES3.Load<LauncherPreferences>(PreferencesKey, PreferencesFile).afterLaunchBehaviour);
            }
        }

        // Blank fields are filled from the UI language (Chinese variants take "Chinese" voices) and the
        // launcher's folder; a missing or unreadable file gives defaults; a complete file is not rewritten.
        [Theory]
        [InlineData(null, "Chinese (Simplified)", "Chinese (Simplified)", "Chinese (Simplified)", "Chinese", "", true)]
        [InlineData("not json", "English", "English", "English", "English", "", true)]
        [InlineData("{\"tkLauncherPreferences\":{\"launcherApplicationLanguage\":\" \",\"gameLanguage\":\"\",\"rootPath\":\"\",\"additionalArguments\":\"-x\",\"exitButtonBehaviour\":1}}",
            "Chinese (Traditional)", "Chinese (Traditional)", "Chinese (Traditional)", "Chinese", "-x", true)]
        [InlineData("{\"tkLauncherPreferences\":{\"launcherApplicationLanguage\":\"Korean\",\"gameLanguage\":\"Japanese\",\"audioLanguage\":\"Korean\",\"rootPath\":\"ROOT\",\"additionalArguments\":\"-y\",\"exitButtonBehaviour\":1}}",
            "English", "Korean", "Japanese", "Korean", "-y", false)]
        public void PreferencesAreValidatedOnLoad(string file, string uiLanguage, string launcherLanguage, string gameLanguage, string audioLanguage,
            string arguments, bool rewritten)
        {
            try
            {
                using (var scene = new LauncherScene())
                {
                    string path = Path.Combine(scene.PersistentPath, PreferencesFile);
                    // The parent of the data path is the rootPath that every case expects, whether
                    // filled in or written into the file.
                    string root = Path.GetDirectoryName(scene.DataPath);
                    // A null file leaves no preferences file at all, which exercises the defaults.
                    if (file != null)
                    {
                        Directory.CreateDirectory(scene.PersistentPath);
                        // ROOT becomes the real root with its backslashes doubled so the JSON
                        // stays valid; file keeps the written text for the rewritten check.
                        File.WriteAllText(path, file = file.Replace("ROOT", root.Replace("\\", "\\\\")));
                    }
                    // Set before Start because blank or missing languages are filled in from it.
                    LocalizationManager.CurrentLanguage = uiLanguage;

                    scene.Start();
                    Answered(scene);

                    LauncherPreferences loaded = scene.Manager.CurrentPreferences;
                    Assert.Equal(launcherLanguage, loaded.launcherApplicationLanguage);
                    Assert.Equal(gameLanguage, loaded.gameLanguage);
                    Assert.Equal(audioLanguage, loaded.audioLanguage);
                    Assert.Equal(root, loaded.rootPath);
                    Assert.Equal(arguments, loaded.additionalArguments);
                    // Both JSON cases store exitButtonBehaviour 1 and expect MinimizeLauncher; a
                    // missing or unparsable file gives CloseLauncher.
                    Assert.Equal(file == null || file == "not json" ? ExitButtonBehaviour.CloseLauncher : ExitButtonBehaviour.MinimizeLauncher, loaded.exitButtonBehaviour);
                    // A complete file keeps its exact text; any other case differs after filling
                    // and saving. With file null, the comparison against the text read back is
                    // always true.
                    Assert.Equal(rewritten, File.ReadAllText(path) != file);
                    // The saved copy holds the filled launcher language, not only the in-memory
                    // preferences.
                    Assert.Equal(launcherLanguage, ES3.Load<LauncherPreferences>(PreferencesKey, PreferencesFile).launcherApplicationLanguage);
                }
            }
            finally
            {
                LocalizationManager.CurrentLanguage = "English";
            }
        }

        // Waits for the info server's answer: a scene disposed before it leaves its query blocking a pool thread.
        private static void Answered(LauncherScene scene) =>
            Assert.True(scene.RunUntil(() => scene.Manager.CurrentInfoServerSettings != null, 10));

        // A closed box, like a tab's old rows, is destroyed at the end of the frame.
        private static void Answer(LauncherScene scene, string button)
        {
            scene.Type("click MessageBox/" + button);
            Engine.Step();
        }

        private static void Tab(LauncherScene scene, int n)
        {
            // Stepping lets the previous tab's rows be destroyed before the next Dump, as in
            // Answer.
            scene.Type("click TabButton(Clone)#" + n);
            Engine.Step();
        }
    }
}
