using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using I2.Loc;
using PBEXLauncher.Common;
using QRCoder;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using Application = UnityEngine.Application;

namespace CalviTor.Tests
{
    /// <summary>
    /// Holds no state of its own; every test creates and disposes its own LauncherScene.
    /// </summary>
    public class MediaAndTitleBarTests
    {
        [Fact]
        public void SlidesFadeInAndAdvance()
        {
            using (var scene = new LauncherScene())
            {
                var media = scene.Scene.GetComponentInChildren<MediaController>(true);
                // An interval of 1 keeps the test short, and it has to be set before Start for the
                // controller to use it.
                media.slideInterval = 1;
                scene.Start();
                Engine.Step();
                SlideHolder first = media.slideHolders[0], second = media.slideHolders[1];
                Sprite firstSprite = first.sprite;

                Assert.NotNull(firstSprite);
                // The first slide is caught part-way through its fade, with alpha strictly between
                // 0 and 1, before it settles at Showing.
                Assert.True(scene.RunUntil(() => first.color.a > 0 && first.color.a < 1, 2));
                Assert.True(scene.RunUntil(() => first.State == SlideHolderState.Showing, 2));
                Assert.Equal(1, first.color.a);
                Assert.True(scene.RunUntil(() => second.State == SlideHolderState.FadingIn, 3));
                Assert.True(scene.RunUntil(() => second.State == SlideHolderState.Showing, 3));

                // Once the second slide is showing, the first holder has been deactivated and the
                // second carries a different sprite.
                Assert.False(first.gameObject.activeSelf);
                Assert.Equal(1, second.color.a);
                Assert.NotEqual(firstSprite, second.sprite);
                Answered(scene);
            }
        }

        [Fact]
        public void SlidesAdvanceWithoutTheTransitionAnimation()
        {
            using (var scene = new LauncherScene())
            {
                var media = scene.Scene.GetComponentInChildren<MediaController>(true);
                media.slideInterval = 1;
                // With the transition off, a single holder just swaps its sprite and stays active,
                // with no fade states.
                media.useSlideTransitionAnimation = false;
                scene.Start();
                Answered(scene);
                SlideHolder first = media.slideHolders[0];
                Sprite shown = first.sprite;

                // The sprite change within 2 of running the scene shows that the 1-unit interval
                // still drives the swap.
                Assert.True(scene.RunUntil(() => first.sprite != shown, 2));
                Assert.True(first.gameObject.activeSelf);
            }
        }

        [Fact]
        public void RemoteVideoPlaysMutedOverTheSlidesAndTheTogglesSwitchVideoAndSound()
        {
            using (var scene = new LauncherScene().Start())
            {
                MediaController media = MediaController.Instance;
                VideoPlayer player = media.mainVideoPlayer;
                Assert.True(scene.RunUntil(() => player.isPlaying, 10));
                // The video comes from the server's launcher folder and starts muted on track 0.
                Assert.Equal(scene.BaseUrl + "/launcher/launcher_video.mp4", player.url);
                Assert.Equal(0, player.GetDirectAudioVolume(0));
                // Once the video plays, the slide group fades to alpha 0 so the video shows
                // through.
                Assert.True(scene.RunUntil(() => media.slideGroup.alpha == 0, 2));

                scene.Type("click bgmToggle");
                // The bgm toggle raises the video's direct audio volume on track 0 from 0 to 1.
                Assert.True(scene.RunUntil(() => player.GetDirectAudioVolume(0) == 1, 2));

                scene.Type("click videoToggle");
                // Turning video off stops the player at once and fades the slides back in. The bgm
                // toggle then leaves the scene dump, because sound only applies to the video.
                Assert.False(player.isPlaying);
                Assert.True(scene.RunUntil(() => media.slideGroup.alpha == 1, 2));
                Assert.DoesNotContain("bgmToggle", scene.Dump());

                scene.Type("click videoToggle");
                Assert.True(player.isPlaying);
                scene.Type("click bgmToggle");
                // Turning the video back on plays it again, and the second bgm click mutes it.
                Assert.True(scene.RunUntil(() => player.GetDirectAudioVolume(0) == 0, 2));
            }
        }

        [Fact]
        public void GalleryShowsOnePhotoAndItsClipsEventsBringOnTheNext()
        {
            using (var scene = new LauncherScene().Start())
            {
                Answered(scene);
                List<GameObject> photos = Gallery.Instance.photoList;
                // Exactly one photo is active at a time, and the next one wraps round to index 0
                // after the last.
                GameObject shown = photos.Single(p => p.activeSelf);
                GameObject next = photos[(photos.IndexOf(shown) + 1) % photos.Count];

                // The photo's clip raises these by name at the start and the end of its fade-out.
                AnimationEvent(shown, "TriggerNoticeFadeBegin");
                Assert.True(next.activeSelf);
                // The incoming photo is moved to the last sibling position, so it draws above the
                // photo that is fading out.
                Assert.Same(next.transform, next.transform.parent.GetChild(next.transform.parent.childCount - 1));
                AnimationEvent(shown, "TriggerNoticeFadeOutComplete");

                // After the fade-out completes, only the incoming photo stays active.
                Assert.Equal(new[] { next }, photos.Where(p => p.activeSelf));
            }
        }

        [Fact]
        public void RandomGalleryNeverBringsOnTheShownPhotoAndRepeatsALoneOne()
        {
            foreach (int count in new[] { 3, 1 })
                using (var scene = new LauncherScene())
                {
                    var gallery = scene.Scene.GetComponentInChildren<Gallery>(true);
                    gallery.photoChangeMode = Gallery.PhotoChangeMode.Random;
                    List<GameObject> photos = gallery.photoList;
                    // RemoveRange(count, 3 - count) keeps the first count photos: all 3 when count
                    // is 3, and only the first when count is 1. This has to happen before Start so
                    // the gallery sees the shortened list.
                    photos.RemoveRange(count, 3 - count);
                    scene.Start();
                    Answered(scene);

                    // Every count-th fade-out start reshuffles: a new round begins on another photo than the
                    // shown one, and a lone photo's rounds bring it on again.
                    for (int i = 0; i < 20 * count; i++)
                    {
                        GameObject shown = photos.Single(p => p.activeSelf);
                        AnimationEvent(shown, "TriggerNoticeFadeBegin");
                        // With one photo there is no other photo to bring on, so only the fade-out
                        // start is raised, and Single checks that the photo is still the one
                        // active.
                        if (count > 1)
                        {
                            AnimationEvent(shown, "TriggerNoticeFadeOutComplete");
                            Assert.NotSame(shown, photos.Single(p => p.activeSelf));
                        }
                    }
                }
        }

        [Fact]
        public void HoveringAQrButtonShowsAQrCodeOfItsUrlAfterTheDelay()
        {
            using (var scene = new LauncherScene().Start())
            {
                Answered(scene);
                SocialButton youtube = Social(scene, SocialButtonType.Youtube), twitter = Social(scene, SocialButtonType.Twitter);

                scene.Type("enter YoutubeButton");
                // The QR sprite is drawn on enter, before it is shown, which is why its pixels can
                // be checked while qrCodeObject is still inactive.
                AssertQrCode("https://youtube.example/en", youtube.qrCodeImage.sprite);
                Assert.False(youtube.qrCodeObject.activeSelf);
                Assert.True(scene.RunUntil(() => youtube.qrCodeObject.activeSelf, 2));
                scene.Type("exit YoutubeButton");
                Assert.False(youtube.qrCodeObject.activeSelf);

                // Leaving before the delay cancels the code; a button without one draws none.
                scene.Type("enter YoutubeButton");
                scene.Type("exit YoutubeButton");
                // Waiting a full 1 after the early exit proves the cancelled delay never shows the
                // code.
                Assert.False(scene.RunUntil(() => youtube.qrCodeObject.activeSelf, 1));
                scene.Type("enter TwitterButton");
                // The Twitter button gets no QR sprite, and the test relies on that.
                Assert.Null(twitter.qrCodeImage.sprite);
            }
        }

        [Theory]
        [InlineData("DiscordButton", "Chinese (Simplified)", "https://discord.example/zh")]
        [InlineData("DiscordButton", "English", "https://discord.example/en")]
        [InlineData("DiscordButton", "Japanese", "https://discord.example/zh")]
        [InlineData("TwitterButton", "Korean", "https://twitter.example/ko")]
        [InlineData("TwitterButton", "English", "https://twitter.example/ja")]
        public void SocialButtonOpensTheLauncherLanguagesUrlElseTheDefaultElseTheFirst(string button, string language, string url)
        {
            using (var scene = new LauncherScene().Start())
            {
                Answered(scene);
                // The launcher language is changed after start and is read at click time.
                scene.Manager.CurrentPreferences.launcherApplicationLanguage = language;

                // Japanese has no Discord address of its own and English has no Twitter one, so
                // those rows check the fallbacks named in the test. The OpenURL log line comes
                // back in the output of the typed click.
                Assert.Contains("Application.OpenURL: " + url, scene.Type("click " + button));
            }
        }

        [Fact]
        public void CrossPlayPanelDrawsItsQrCodeShowsItselfAndOpensItsUrl()
        {
            using (var scene = new LauncherScene().Start())
            {
                Answered(scene);
                var panel = scene.Scene.GetComponentInChildren<CrossPlayPanel>();
                var animator = panel.GetComponent<Animator>();

                // The QR code is drawn from the panel's own URL before the panel is shown.
                AssertQrCode(panel.qrCodeUrl, panel.qrCodeImage.sprite);
                // The panel is hidden at first, and the "Display" animator bool turns true within
                // 3.
                Assert.False(Displayed(animator));
                Assert.True(scene.RunUntil(() => Displayed(animator), 3));
                Assert.Contains("Application.OpenURL: " + panel.qrCodeUrl, scene.Type("click qrButton"));
            }
        }

        [Fact]
        public void HoveringTheMainButtonWidensTheDrawnCircle()
        {
            using (var scene = new LauncherScene().Start())
            {
                Answered(scene);
                MainButtonDrawer drawer = scene.Manager.mainButtonController.mainButtonDrawer;
                Sprite drawn = drawer.graphic.sprite;
                // Counts fully transparent pixels in the first drawing, with the circular backdrop
                // at its resting scale of 0.9.
                int small = ClearPixels(drawn);
                Assert.Equal(0.9f, drawer.circularBgGroup.transform.localScale.x, 3);

                scene.Type("enter mainButton");
                // On hover the drawing gains more than 20 transparent pixels while the backdrop
                // scales up to 1.
                Assert.True(scene.RunUntil(() => ClearPixels(drawer.graphic.sprite) > small + 20 && drawer.circularBgGroup.transform.localScale.x == 1, 3));
                scene.Type("exit mainButton");
                // On exit the drawing shrinks back to exactly its original transparent-pixel
                // count.
                Assert.True(scene.RunUntil(() => ClearPixels(drawer.graphic.sprite) == small, 5));
                // Each drawing destroys the sprite it replaces.
                Assert.True(drawn == null);
            }
        }

        [Fact]
        public void TitleBarMinimizesMaximizesRestoresAndDragsTheWindow()
        {
            using (var scene = new LauncherScene().Start())
            {
                Answered(scene);
                TitleBarUtility bar = TitleBarUtility.Instance;

                scene.Type("click minimizeButton");
                // Every state change is reported in the Window text as "state=...", which Window()
                // reads.
                Assert.Contains("state=Minimized", Window());
                scene.Type("click maximizeButton");
                Assert.Contains("state=Maximized", Window());
                // The maximize button toggles. When maximized it shows the restore icon and a
                // second click restores Normal with the maximize icon back.
                Assert.True(bar.iconRestore.activeSelf && !bar.iconMaximize.activeSelf);
                scene.Type("click maximizeButton");
                Assert.Contains("state=Normal", Window());
                Assert.True(bar.iconMaximize.activeSelf && !bar.iconRestore.activeSelf);

                // Pressed on the bar at (300, 650), dragged 100 right and 50 down (the engine's y runs up).
                Match before = Regex.Match(Window(), @"pos=\((-?\d+),(-?\d+)\)");
                scene.Type("drag TopbarDragArea 300 650 400 600");
                // Dragging the bar leaves the window frameless, and its position moves by the drag
                // converted to screen coordinates.
                Assert.Contains("framed=False", Window());
                // For example, a drag from (300, 650) to (400, 600) is +100 in x and -50 in the
                // engine's upward y, which moves the window to (x + 100, y + 50).
                Assert.Contains($"pos=({int.Parse(before.Groups[1].Value) + 100},{int.Parse(before.Groups[2].Value) + 50})", Window());
            }
        }

        [Fact]
        public void CloseButtonQuitsOnlyAfterTheConfirmation()
        {
            using (var scene = new LauncherScene().Start())
            {
                Answered(scene);
                bool quit = false;
                // The quitting handler is the only observer of the quit, so it is subscribed
                // before the close button is clicked.
                Application.quitting += () => quit = true;

                scene.Type("click closeButton");
                // The close button only opens the confirmation box. Quitting waits for Button1,
                // whose click output contains the "ManualQuitLauncher" log line.
                Assert.False(quit);
                Assert.Contains("ManualQuitLauncher", scene.Type("click MessageBox/Button1"));
                Assert.True(quit);
            }
        }

        [Fact]
        public void CloseButtonMinimizesWhenThePreferenceSaysSo()
        {
            using (var scene = new LauncherScene().Start())
            {
                Answered(scene);
                // With the preference set to minimize, the close button skips the confirmation
                // entirely.
                scene.Manager.SetCloseButtonBehaviour(ExitButtonBehaviour.MinimizeLauncher);
                // Maximizing first makes "Minimized" a real change from the current state.
                scene.Type("click maximizeButton");

                scene.Type("click closeButton");

                Assert.Contains("state=Minimized", Window());
                Assert.Null(GameObject.Find("MessageBox"));
            }
        }

        // No desktop here to open the tray menu: its items are clicked as the menu would.
        [Fact]
        public void TrayMenuFollowsTheLanguageAndShowsTheWindowOrQuitsWithoutAsking()
        {
            try
            {
                using (var scene = new LauncherScene().Start())
                {
                    Answered(scene);
                    Assert.Equal(new[] { "Show launcher", "Exit launcher" }, TrayItems(scene.Manager).Select(i => i.Text));
                    scene.Type("click settingsPanelButton");
                    // Index 3 of the launcher language dropdown switches the tray texts to the
                    // Japanese expected below. The item list is read again because the tray items
                    // are rebuilt.
                    scene.Type("select launcherApplicationLanguageDropdown 3");
                    ToolStripItem[] items = TrayItems(scene.Manager);
                    Assert.Equal(new[] { "ランチャーを表示", "ランチャーを終了" }, items.Select(i => i.Text));

                    scene.Type("click minimizeButton");
                    // The show item restores a minimized window to Normal.
                    items[0].PerformClick();
                    Assert.Contains("state=Normal", Window());

                    bool quit = false;
                    Application.quitting += () => quit = true;
                    items[1].PerformClick();
                    // The exit item quits without a confirmation box, but not synchronously, which
                    // is why the test polls for the quit.
                    Assert.True(scene.RunUntil(() => quit, 2));
                    Assert.Null(GameObject.Find("MessageBox"));
                }
            }
            finally
            {
                // LocalizationManager.CurrentLanguage is static, so it is set back to English even
                // when an assertion fails, keeping later tests in English.
                LocalizationManager.CurrentLanguage = "English";
            }
        }

        // Waits for the info server's answer: a scene disposed before it leaves its query blocking a pool thread.
        private static void Answered(LauncherScene scene) =>
            Assert.True(scene.RunUntil(() => scene.Manager.CurrentInfoServerSettings != null, 10));

        /// <summary>
        /// Reads the text of the "Window" Text object, made of fields such as "state=...",
        /// "pos=(x,y)" and "framed=...".
        /// </summary>
        private static string Window() => GameObject.Find("Window").GetComponent<Text>().text;

        /// <summary>
        /// Includes inactive buttons, and Single fails if a type has no button or more than one.
        /// </summary>
        private static SocialButton Social(LauncherScene scene, SocialButtonType type) =>
            scene.Scene.GetComponentsInChildren<SocialButton>(true).Single(b => b.type == type);

        /// <summary>
        /// Calls the photo's private, parameterless clip-event handler by name, just as its
        /// animation clip would.
        /// </summary>
        private static void AnimationEvent(GameObject photo, string name) =>
            typeof(PhotoAnimEventTrigger).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(photo.GetComponent<PhotoAnimEventTrigger>(), null);

        /// <summary>
        /// Reads the manager's private tray icon and returns the items of its context menu.
        /// </summary>
        private static ToolStripItem[] TrayItems(LauncherManager manager)
        {
            var icon = (NotifyIcon)typeof(LauncherManager).GetField("_trayIcon", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
            return icon.ContextMenuStrip.Items.Cast<ToolStripItem>().ToArray();
        }

        // The engine stand-in keeps these internal; the launcher only writes them.
        private static bool Displayed(Animator animator) =>
            ((Dictionary<int, bool>)typeof(Animator).GetField("bools", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(animator))
            .TryGetValue(Animator.StringToHash("Display"), out bool on) && on;

        /// <summary>
        /// Returns the sprite texture's pixel array, and gives the texture width through the out
        /// parameter.
        /// </summary>
        private static Color[] Pixels(Sprite sprite, out int width)
        {
            var texture = (Texture2D)typeof(Sprite).GetField("texture", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sprite);
            width = texture.width;
            return (Color[])typeof(Texture2D).GetField("pixels", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(texture);
        }

        /// <summary>
        /// Counts pixels whose alpha is exactly 0.
        /// </summary>
        private static int ClearPixels(Sprite sprite) => Pixels(sprite, out _).Count(c => c.a == 0);

        // Dark where the code's module is set; the texture's rows run bottom-up.
        private static void AssertQrCode(string text, Sprite sprite)
        {
            // Regenerates the QR module matrix with QRCoder at error-correction level Q, so it
            // matches the one the sprite was drawn from.
            List<System.Collections.BitArray> modules = QRCodeGenerator.GenerateQrCode(text, QRCodeGenerator.ECCLevel.Q).ModuleMatrix;
            Color[] pixels = Pixels(sprite, out int size);
            // One pixel per module: the texture's width equals the matrix side.
            Assert.Equal(modules.Count, size);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    Assert.Equal(modules[y][x], pixels[(size - 1 - y) * size + x].r == 0);
        }
    }
}
