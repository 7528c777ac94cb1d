// The launcher's start: Unity's part. Unity would load the launcher's scene; here the scene's objects
// are built as blank placeholders named after the fields that reference them, wired as the scene
// wires them, and the engine stand-in's player loop runs, driven by typed lines (see README).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CalviTor.Patch.Launcher.Scripts;
using I2.Loc;
using Scripts;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// Only components from this assembly get their references filled; engine and UI components
    /// stay bare.
    /// </summary>
    static readonly Assembly LauncherScripts = typeof(LauncherManager).Assembly;
    /// <summary>
    /// Item and Row parent their prefabs here, so BuildScene must create this before calling them.
    /// </summary>
    static Transform prefabs;

    static void Main()
    {
        Engine.Initialize();
        BuildScene().SetActive(true);
        // Run drives the player loop from lines read on the console, and its result becomes the
        // process exit code.
        Environment.Exit(Engine.Run(Console.In));
    }

    // Builds the scene inactive and wired; activating it runs every Awake, then the Starts.
    public static GameObject BuildScene()
    {
        // Prefab assets: never active themselves, only their clones are.
        prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);
        // The scene is built inactive, so that every Awake runs after the wiring and before any Start.
        var scene = new GameObject("Scene");
        scene.SetActive(false);
        var root = scene.transform;

        // Add uses depth 0, so nothing is filled yet. Fields assigned below therefore count as set
        // when the fill pass runs and are not replaced by placeholders.
        var lm = Add<LauncherManager>(root);
        // The scene's inspector checkbox for the debug window.
        lm.showExtraDebugInfo = Environment.GetCommandLineArgs().Contains("-showExtraDebugInfo");
        lm.launcher = Add<Launcher>(root);
        lm.Dispatcher = Add<Dispatcher>(root);
        lm.mainButtonController = Add<MainButtonController>(root);
        lm.preLauncher = Add<PreLauncherManager>(root);
        Add<EpicSettings>(root);

        var sc = Add<SettingController>(root);
        // The prefabs sit under the inactive Prefabs root, outside the scene, so the fill pass
        // over the scene never reaches them. Part fills their launcher components itself.
        sc.mainCategoryTabButtonPrefab = Item("TabButton", typeof(Toggle));
        sc.groupTitlePrefab = Item("GroupTitle", typeof(Text));
        sc.hintTextPrefab = Item("HintText", typeof(Text));
        sc.dropDownPrefab = Row("DropDownRow", typeof(Dropdown));
        sc.singleTogglePrefab = Row("ToggleRow", typeof(Toggle));
        sc.inputFieldPrefab = Row("InputFieldRow", typeof(InputFieldControl));
        sc.toggleGroupPrefab = Row("ToggleGroupRow", typeof(SettingToggleGroup));
        // includeInactive must be true: the row lies under the inactive Prefabs root, and without
        // the flag the lookup would skip it.
        sc.toggleGroupPrefab.GetComponentInChildren<SettingToggleGroup>(true).itemPrefab = Item("ToggleItem", typeof(Toggle));
        sc.singleLineButtonPrefab = Item("ButtonRow", typeof(ButtonGroupControl));
        var buttonRow = sc.singleLineButtonPrefab.GetComponent<ButtonGroupControl>();
        buttonRow.itemPrefab = Item("ButtonItem", typeof(Button));
        buttonRow.tipBtnPrefab = Tip("TipButton", prefabs);
        sc.singleLineLabelPrefab = Item("LabelRow", typeof(SingleLineLabelControl));
        // The settings scheme's custom prefabs.
        Item("RootPathControl", typeof(PathControl));
        Item("UpdaterModule", typeof(VersionUpdaterControl));

        var panel = Add<SettingsPanel>(root);
        var ls = Add<LanguageSelector>(root);
        var ps = Add<PathSelector>(root);
        var media = Add<MediaController>(root);
        media.mediaType = MediaType.SlidesThenVideo;
        // The curve rises from 0 at time 0 to 1 at time 2.
        media.mainLogoKeyCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(2, 1));
        // Three blank 16×9 sprites named slide0 to slide2, each with its pivot at the corner.
        media.slideSourceImages = Enumerable.Range(0, 3).Select(i =>
        {
            var sprite = Sprite.Create(new Texture2D(16, 9), new Rect(0, 0, 16, 9), Vector2.zero, 100);
            sprite.name = "slide" + i;
            return sprite;
        }).ToArray();
        var gallery = Add<Gallery>(root);
        // Each photo carries an Image, an Animator and a PhotoAnimEventTrigger.
        gallery.photoList = Enumerable.Range(0, 3).Select(i =>
        {
            var photo = Make("photo" + i, gallery.transform);
            Part(photo, typeof(Image));
            photo.AddComponent<Animator>();
            photo.AddComponent<PhotoAnimEventTrigger>();
            return photo;
        }).ToList();
        var titleBar = Add<TitleBarUtility>(root);
        Add<TopbarDragArea>(titleBar.transform);
        var modal = Add<ModalUpdatePanel>(root);

        var social = Add<SocialButtonController>(root);
        social.visibleTypes = new List<SocialButtonType> { SocialButtonType.Youtube, SocialButtonType.Discord, SocialButtonType.Twitter };
        // Each tuple is a language, a URL and whether it is the default. For example, Discord's
        // default is its Chinese (Simplified) link.
        social.socialButtons = new[]
        {
            Social(social, SocialButtonType.Facebook, false, ("English", "https://facebook.example/en", false)),
            Social(social, SocialButtonType.Twitter, false, ("Japanese", "https://twitter.example/ja", false), ("Korean", "https://twitter.example/ko", false)),
            Social(social, SocialButtonType.Discord, false, ("English", "https://discord.example/en", false), ("Chinese (Simplified)", "https://discord.example/zh", true)),
            Social(social, SocialButtonType.Youtube, true, ("English", "https://youtube.example/en", true)),
        };
        var crossPlay = Make("CrossPlayPanel", root);
        crossPlay.AddComponent<Animator>();
        Part(crossPlay, typeof(CrossPlayPanel));
        Add<VersionUpdaterControl>(root);
        Tip("QuestionMarkTip", root);

        // Every placeholder the scripts reference.
        foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(true))
            if (c.GetType().Assembly == LauncherScripts)
                Fill(c, 2);

        // What the scene wires beyond the fields: list items, start states, button and hover events.
        ls.toggleTemplate.transform.SetParent(ls.togglePanel.transform);
        // Everything from here on relies on the fill pass having made placeholders such as
        // slideGroup, togglePanel, mainButtonDrawer and epicLoginBusyScreen.
        media.slideHolders = new[] { "slideHolder0", "slideHolder1" }
            .Select(n => (SlideHolder)Part(Make(n, media.slideGroup.transform), typeof(SlideHolder))).ToList();
        ((RectTransform)lm.mainButtonController.mainButtonDrawer.graphic.transform).sizeDelta = new Vector2(60, 60);
        Part(Make("DotAnim", lm.epicLoginBusyScreen.transform), typeof(Text)).gameObject.AddComponent<DotAnim>();
        // Deactivated while the scene is still inactive, so these objects get no Awake when the
        // scene is activated.
        foreach (var go in new[] { lm.epicLoginBusyScreen, lm.preLauncher.quittingUI, lm.preLauncher.debugPanel, panel.bg, panel.panel, modal.bg, modal.controlPanel }
                     .Concat(social.socialButtons.Select(b => b.qrCodeObject)))
            go.SetActive(false);

        // Each Btn adds a new child button under the given parent, with its own Image and caption.
        Btn(lm.transform, "exitButton", lm.OnExitButton);
        Btn(lm.transform, "homeLinkButton", lm.OnHomeLinkButton);
        Btn(lm.transform, "videoButton", lm.OnVideoButton);
        Btn(lm.transform, "secretButton", lm.OnSecretClicked);
        // SettingsPanel.Instance and CurrentPreferences are read when the button is clicked, not
        // while the scene is built.
        Btn(lm.transform, "settingsPanelButton", () => SettingsPanel.Instance.Show(lm.CurrentPreferences));
        var mbc = lm.mainButtonController;
        // The hover notifies the controller and also resizes the drawer.
        Hover(mbc.mainButton.gameObject, () => { mbc.OnPointerEnterMainButton(); mbc.mainButtonDrawer.SetRadiusLarge(); },
            () => { mbc.OnPointerExitMainButton(); mbc.mainButtonDrawer.SetRadiusSmall(); });
        var plm = lm.preLauncher;
        Btn(plm.transform, "debugButton", plm.ShowDebugPanel);
        Btn(plm.debugPanel.transform, "hideDebugPanel", plm.HideDebugPanel);
        Btn(plm.debugPanel.transform, "resetDeclinedVersion", plm.ResetDeclinedVersion);
        Btn(plm.debugPanel.transform, "revealStagingDir", plm.OnDebugBtn_RevealStagingDir);
        Btn(plm.debugPanel.transform, "clearStagingArea", plm.OnDebugBtn_ClearStagingArea);
        Btn(plm.debugPanel.transform, "compareVersions", plm.OnDebugBtn_CallCompareVersions);
        Btn(plm.debugPanel.transform, "resetProgressionRecord", plm.OnDebugBtn_ResetLauncherProgressionRecord);
        // lm.launcher holds the Launcher added above, and the cast reaches its
        // GenerateDebugReport.
        Btn(plm.debugPanel.transform, "generateDebugReport", ((Launcher)lm.launcher).GenerateDebugReport);
        Btn(sc.panel, "buttonConfirm", sc.OnBtnConfirm);
        Btn(sc.panel, "buttonExit", sc.OnBtnExit);
        Btn(ls.panel.transform, "buttonConfirm", ls.OnConfirmButtonClicked);
        // These buttons are placeholders the fill pass already made, so listeners go straight on
        // them. resetPathButton is a bare GameObject and gets a Button added first.
        ps.buttonInstall.onClick.AddListener(ps.OnBtnInstall);
        ps.BtnChangeGameLanguage.onClick.AddListener(ps.OnBtnChangeGameLanguage);
        ps.BtnChangeAudioLanguage.onClick.AddListener(ps.OnBtnChangeAudioLanguage);
        ps.resetPathButton.AddComponent<Button>().onClick.AddListener(ps.OnBtnResetPath);
        Btn(ps.panel.transform, "buttonChangePath", ps.OnBtnChangePath);
        Btn(ps.panel.transform, "buttonClose", ps.OnBtnClose);
        Hover(ps.pathText.gameObject, ps.OnPathTextPointerEnter, ps.OnPathTextPointerExit);

        return scene;
    }

    static GameObject Make(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go;
    }

    /// <summary>
    /// Builds a child named after T and adds T with depth 0.
    /// </summary>
    static T Add<T>(Transform parent) where T : Component => (T)Part(Make(typeof(T).Name, parent), typeof(T), 0);

    // A placeholder component: texts carry a Localize, selectables an Image and a caption, as in the
    // scene; the launcher's own components get their references filled.
    static Component Part(GameObject go, Type type, int depth = 2)
    {
        var c = go.AddComponent(type);
        if (c is Text)
            go.AddComponent<Localize>();
        if (c is Selectable s)
        {
            s.targetGraphic = go.AddComponent<Image>();
            Part(Make("Text", go.transform), typeof(Text));
        }
        if (type.Assembly == LauncherScripts && depth > 0)
            Fill(c, depth);
        return c;
    }

    // Fills a component's unset object fields (public or [SerializeField]) with placeholder children
    // named after the fields; a "panel" is made first and holds the others. Prefabs, lists and arrays
    // are set by BuildScene.
    static void Fill(Component c, int depth)
    {
        var fields = new List<FieldInfo>();
        // Walks up the base classes while they belong to the launcher assembly. Inherited fields
        // count, and fields marked NonSerialized or named with a "Prefab" suffix do not.
        for (var t = c.GetType(); t != null && t.Assembly == LauncherScripts; t = t.BaseType)
            fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(f => !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.Name.EndsWith("Prefab")));
        var parent = c.transform;
        // false sorts before true, so "panel" comes first. OrderBy is stable, so the other fields
        // keep their order.
        foreach (var f in fields.OrderBy(f => f.Name != "panel"))
        {
            var type = f.FieldType;
            // Uses UnityEngine.Object's truth test, so a missing or destroyed object counts as
            // unset. Components that Part already filled are visited again by the scene pass, and
            // this check keeps the first placeholders.
            if (!(f.GetValue(c) is Object set && set))
            {
                if (type == typeof(GameObject))
                    f.SetValue(c, Make(f.Name, parent));
                else if (type == typeof(Transform) || type == typeof(RectTransform))
                    f.SetValue(c, Make(f.Name, parent).transform);
                else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                    f.SetValue(c, Part(Make(f.Name, parent), type, depth - 1));
            }
            if (f.Name == "panel")
                parent = f.GetValue(c) is GameObject g ? g.transform : (Transform)f.GetValue(c);
        }
    }

    static GameObject Item(string name, Type type) => Part(Make(name, prefabs), type).gameObject;

    // A settings row: child 0 is its label, child 1 the control.
    static GameObject Row(string name, Type control)
    {
        var row = Make(name, prefabs);
        Part(Make("Label", row.transform), typeof(Text));
        // Part fills the control with the default depth 2.
        Part(Make(control.Name, row.transform), control);
        return row;
    }

    static GameObject Tip(string name, Transform parent)
    {
        var tip = Make(name, parent);
        var bubble = Make("bubble", tip.transform);
        bubble.AddComponent<CanvasGroup>();
        Part(Make("Text", bubble.transform), typeof(Text));
        // QuestionMarkTip is added directly, not through Part, so Fill does not run on it here.
        tip.AddComponent<QuestionMarkTip>().bubble = bubble;
        return tip;
    }

    static SocialButton Social(Component owner, SocialButtonType type, bool qrCode, params (string language, string url, bool isDefault)[] urls)
    {
        // Named from the enum, for example "TwitterButton". Part fills its fields.
        var button = (SocialButton)Part(Make(type + "Button", owner.transform), typeof(SocialButton));
        button.type = type;
        button.useQRCode = qrCode;
        button.urls = urls.Select(u => new SocialButton.SocialButtonLocalizedUrl { language = u.language, url = u.url, isDefault = u.isDefault }).ToList();
        return button;
    }

    static void Btn(Transform parent, string name, UnityAction onClick) =>
        ((Button)Part(Make(name, parent), typeof(Button))).onClick.AddListener(onClick);

    static void Hover(GameObject go, Action enter, Action exit)
    {
        var trigger = go.AddComponent<HoverTrigger>();
        trigger.enter = enter;
        trigger.exit = exit;
    }

    // The scene's EventTrigger: pointer enter and exit call the handlers the scene names.
    class HoverTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Action enter, exit;
        public void OnPointerEnter(PointerEventData eventData) => enter();
        public void OnPointerExit(PointerEventData eventData) => exit();
    }
}
