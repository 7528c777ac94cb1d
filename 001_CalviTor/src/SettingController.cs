/*
 * Builds a settings panel at runtime from a SettingUIScheme asset loaded from Resources. Each
 * SettingMeta entry gives a category (which becomes a tab), an optional group title, a control
 * type that picks a prefab, and method names. Those names are looked up by reflection on this
 * class and called to wire the new control to LauncherManager preferences. Show activates the
 * panel and rebuilds tabs and content, and picking a tab clears the content area and instantiates
 * only that category's entries. Many setup methods branch on Application.isPlaying so
 * PreviewInEditor can build the same layout outside play mode with placeholder values and no
 * listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using I2.Loc;
using SolteVo.UI;
using UnityEngine;
using UnityEngine.UI;
using PBEXLauncher.Common;
using DG.Tweening;

public class SettingController : MonoBehaviour
{
    /// <summary>
    /// Path passed to Resources.Load, so the asset must sit under a Resources folder with this
    /// name.
    /// </summary>
    public const string SETTINGS_SCHEME_PATH = "SettingsScheme";

    /// <summary>
    /// Assigned in Awake with no guard, so with several instances the last one to wake wins.
    /// </summary>
    public static SettingController Instance;

    public Transform panel;
    public Transform background;

    public GameObject mainCategoryTabButtonPrefab;
    public GameObject groupTitlePrefab;
    public GameObject dropDownPrefab;
    public GameObject singleTogglePrefab;
    public GameObject toggleGroupPrefab;
    public GameObject inputFieldPrefab;
    public GameObject singleLineButtonPrefab;
    public GameObject singleLineLabelPrefab;
    public GameObject hintTextPrefab;

    /// <summary>
    /// True only when both objects are active; Show and Hide always switch them together.
    /// </summary>
    public bool IsVisible => panel.gameObject.activeSelf && background.gameObject.activeSelf;

    public Transform mainCategoryTabParent;
    public Transform tabContentParent;

    public Text preferenceSavedText;
    public float preferenceSavedTextDuration = 2.0f;
    /// <summary>
    /// Holds the running "saved" notice tween so a new save can kill it and restart; reset to null
    /// when the tween completes.
    /// </summary>
    private Sequence preferenceSavedTextSequence;

    private SettingUIScheme _currentScheme;

    /// <summary>
    /// Maps tab position to category key, filled by InitTabs in order of first appearance.
    /// SetSelectedTab reads it, so InitTabs must run first; an index with no entry throws
    /// KeyNotFoundException.
    /// </summary>
    private Dictionary<int, string> _tabIndexToKeyDictionary = new Dictionary<int, string>();

    void Awake()
    {
        Instance = this;
        // The scheme is loaded once here; PreviewInEditor reloads it itself.
        _currentScheme = Resources.Load<SettingUIScheme>(SETTINGS_SCHEME_PATH);
        preferenceSavedText.gameObject.SetActive(false);

        // Starts hidden, so nothing is built until Show is called.
        Hide();
    }

    void Start()
    {
        LauncherManager.Instance.PreferenceSaved += OnPreferenceSaved;
    }

    /// <summary>
    /// Rebuilds both the tab strip and the content on every call; the default opens the first
    /// category.
    /// </summary>
    public void Show(int selectedTab = 0)
    {
        panel.gameObject.SetActive(true);
        background.gameObject.SetActive(true);

        ConstructUI(selectedTab);
    }

    public void Hide()
    {
        panel.gameObject.SetActive(false);
        background.gameObject.SetActive(false);
    }

    void ConstructUI(int selectedTab)
    {
        InitTabs(selectedTab);
        SetSelectedTab(selectedTab);
    }

    /// <summary>
    /// Reloads the scheme because Awake, which normally loads it, does not run outside play mode
    /// for this component.
    /// </summary>
    public void PreviewInEditor(int selectedTab)
    {
        _currentScheme = Resources.Load<SettingUIScheme>(SETTINGS_SCHEME_PATH);

        InitTabs(selectedTab);
        SetSelectedTab(selectedTab);
    }

    /// <summary>
    /// Collects distinct category keys in first-seen order; for categories [General, General, Game,
    /// General, About] the tabs become 0 General, 1 Game, 2 About.
    /// </summary>
    void InitTabs(int selectedIndex)
    {
        // Clearing first keeps the dictionary Add below from throwing on a repeated index when
        // tabs are rebuilt.
        _tabIndexToKeyDictionary.Clear();
        List<string> categories = new List<string>();

        foreach (SettingMeta meta in _currentScheme.metaList)
        {
            if (!categories.Contains(meta.categoryKey))
            {
                categories.Add(meta.categoryKey);
                _tabIndexToKeyDictionary.Add(categories.Count - 1, meta.categoryKey);
            }
        }

        // Reuses an existing ToggleGroup or adds one. allowSwitchOff is only forced off on a newly
        // added group, which keeps one tab always selected.
        ToggleGroup toggleGroup = mainCategoryTabParent.gameObject.GetComponent<ToggleGroup>();
        if (toggleGroup == null)
        {
            toggleGroup = mainCategoryTabParent.gameObject.AddComponent<ToggleGroup>();
            toggleGroup.allowSwitchOff = false;
        }

        // Old tabs are removed before new ones are added; in play mode Destroy is deferred to the
        // end of the frame.
        ClearTabs();

        for (int i = 0; i < categories.Count; i++)
        {
            GameObject tab = Instantiate(mainCategoryTabButtonPrefab, mainCategoryTabParent);
            tab.GetComponentInChildren<Localize>().SetTerm(categories[i]);

            Toggle tabToggle = tab.GetComponent<Toggle>();
            // isOn is set before the group and listener are attached, so the initial selection
            // does not call SetSelectedTab; ConstructUI calls it explicitly instead.
            tabToggle.isOn = (selectedIndex == i);
            tabToggle.group = toggleGroup;

            // Copies the loop variable so each listener captures its own tab index rather than the
            // final value of i.
            int index = i;
            // Listeners are attached only in play mode, so the editor preview stays static.
            if (Application.isPlaying)
                tabToggle.onValueChanged.AddListener(isOn =>
                {
                    // Switching tabs also fires false on the previously selected toggle; only the
                    // true event rebuilds content.
                    if (isOn)
                        SetSelectedTab(index);
                });
        }
    }

    /// <summary>
    /// Scans the whole metaList and keeps entries of the selected category, so rows appear in list
    /// order.
    /// </summary>
    void SetSelectedTab(int index)
    {
        ClearTabContent();

        // A group title is emitted once, before the first enabled entry with that group key. Later
        // entries of the same group get no second title even if other entries come between them.
        HashSet<string> visitedGroupKeySet = new HashSet<string>();
        for (int i = 0; i < _currentScheme.metaList.Count; i++)
        {
            if (_currentScheme.metaList[i].categoryKey == _tabIndexToKeyDictionary[index])
            {
                SettingMeta currentMeta = _currentScheme.metaList[i];

                // Disabled entries are skipped before the group check, so a group whose entries
                // are all disabled gets no title.
                if (!currentMeta.enabled) continue;

                // The row whose first method is SetAfterGameLaunchBehaviourToggleGroup is omitted
                // when both LauncherManager flags tested here are true.
                if (currentMeta.methodNames.Length > 0 && currentMeta.methodNames[0] == "SetAfterGameLaunchBehaviourToggleGroup" &&
                    LauncherManager.Instance.IsEpicBuild && LauncherManager.Instance.forceQuitLauncherAfterGameLaunchForEpicBuilds)
                    continue;

                if (!string.IsNullOrWhiteSpace(currentMeta.groupKey) && !visitedGroupKeySet.Contains(currentMeta.groupKey))
                {
                    visitedGroupKeySet.Add(currentMeta.groupKey);
                    var obj = Instantiate(groupTitlePrefab, tabContentParent);
                    obj.GetComponentInChildren<Localize>().SetTerm(currentMeta.groupKey);
                }

                GameObject go = null;

                // Each case instantiates its prefab under tabContentParent, labels or hides the
                // prefab's first child, then reflectively invokes methodNames[0] with the control.
                // GetMethod without binding flags finds only public methods, and Invoke throws if
                // the method's parameter does not accept the argument passed.
                switch (currentMeta.controlType)
                {
                    case ControlType.DropDown:
                        go = Instantiate(dropDownPrefab, tabContentParent);

                        // Prefab layout is assumed: the label lives under child 0. Without a label
                        // key that child is hidden, so the control takes the full row.
                        if (currentMeta.labelKeys.Length > 0 && !string.IsNullOrWhiteSpace(currentMeta.labelKeys[0]))
                            go.transform.GetChild(0).GetComponentInChildren<Localize>().SetTerm(currentMeta.labelKeys[0]);
                        else
                            go.transform.GetChild(0).gameObject.SetActive(false);

                        if (currentMeta.methodNames.Length > 0 && !string.IsNullOrWhiteSpace(currentMeta.methodNames[0]))
                        {
                            Dropdown d_component = go.GetComponentInChildren<Dropdown>();
                            if (d_component != null)
                            {
                                MethodInfo info = typeof(SettingController).GetMethod(currentMeta.methodNames[0]);
                                if (info != null)
                                    info.Invoke(this, new object[] { d_component });
                            }
                            else
                                Debug.LogError("No Dropdown found in prefab");
                        }
                        break;
                    case ControlType.SingleToggle:
                        go = Instantiate(singleTogglePrefab, tabContentParent);

                        // Unlike the other labelled cases, a toggle without a label key keeps its
                        // first child visible.
                        if (currentMeta.labelKeys.Length > 0 && !string.IsNullOrWhiteSpace(currentMeta.labelKeys[0]))
                            go.transform.GetChild(0).GetComponentInChildren<Localize>().SetTerm(currentMeta.labelKeys[0]);

                        if (currentMeta.methodNames.Length > 0 && !string.IsNullOrWhiteSpace(currentMeta.methodNames[0]))
                        {
                            MethodInfo info = typeof(SettingController).GetMethod(currentMeta.methodNames[0]);
                            if (info != null)
                                info.Invoke(this, new object[] { go.GetComponentInChildren<Toggle>() });
                        }
                        break;
                    case ControlType.ToggleGroup:
                        go = Instantiate(toggleGroupPrefab, tabContentParent);

                        if (currentMeta.labelKeys.Length > 0 && !string.IsNullOrWhiteSpace(currentMeta.labelKeys[0]))
                            go.transform.GetChild(0).GetComponentInChildren<Localize>().SetTerm(currentMeta.labelKeys[0]);
                        else
                            go.transform.GetChild(0).gameObject.SetActive(false);

                        if (currentMeta.methodNames.Length > 0 && !string.IsNullOrWhiteSpace(currentMeta.methodNames[0]))
                        {
                            SettingToggleGroup tg = go.GetComponentInChildren<SettingToggleGroup>();
                            if (tg != null)
                            {
                                MethodInfo info = typeof(SettingController).GetMethod(currentMeta.methodNames[0]);
                                if (info != null)
                                    info.Invoke(this, new object[] { tg });
                            }
                            else
                                Debug.LogError("No ToggleGroup found in prefab");
                        }
                        break;
                    case ControlType.InputField:
                        go = Instantiate(inputFieldPrefab, tabContentParent);

                        if (currentMeta.labelKeys.Length > 0 && !string.IsNullOrWhiteSpace(currentMeta.labelKeys[0]))
                            go.transform.GetChild(0).GetComponentInChildren<Localize>().SetTerm(currentMeta.labelKeys[0]);
                        else
                            go.transform.GetChild(0).gameObject.SetActive(false);

                        if (currentMeta.methodNames.Length > 0 && !string.IsNullOrWhiteSpace(currentMeta.methodNames[0]))
                        {
                            InputFieldControl ipf = go.GetComponentInChildren<InputFieldControl>();
                            if (ipf != null)
                            {
                                MethodInfo info = typeof(SettingController).GetMethod(currentMeta.methodNames[0]);
                                if (info != null)
                                    info.Invoke(this, new object[] { ipf });
                            }
                            else
                                Debug.LogError("No InputFieldControl found in prefab");
                        }
                        break;
                    // Binds every method name as a parameterless Action, one per button.
                    // CreateDelegate throws if a found method has parameters or a return value.
                    case ControlType.SingleLineButton:
                        go = Instantiate(singleLineButtonPrefab, tabContentParent);

                        ButtonGroupControl buttonGroupControl = go.GetComponent<ButtonGroupControl>();

                        var labelKeys = currentMeta.labelKeys.ToList();
                        var subParams = currentMeta.paramKeys.ToList();
                        var methodActions = new List<Action>();

                        for (int j = 0; j < currentMeta.methodNames.Length; j++)
                        {
                            MethodInfo info = typeof(SettingController).GetMethod(currentMeta.methodNames[j]);
                            if (info != null)
                                methodActions.Add((Action)Delegate.CreateDelegate(typeof(Action), this, info));
                            else
                                methodActions.Add(null);
                        }

                        buttonGroupControl.Initialize(labelKeys, subParams, methodActions);
                        break;
                    case ControlType.SingleLineLabel:
                        go = Instantiate(singleLineLabelPrefab, tabContentParent);

                        SingleLineLabelControl labelControl = go.GetComponent<SingleLineLabelControl>();
                        if (currentMeta.labelKeys.Length > 0 && !string.IsNullOrWhiteSpace(currentMeta.labelKeys[0]))
                            labelControl.SetLabel(currentMeta.labelKeys[0]);
                        else
                            labelControl.SetLabel(string.Empty);

                        if (currentMeta.methodNames.Length > 0 && !string.IsNullOrWhiteSpace(currentMeta.methodNames[0]))
                        {
                            MethodInfo info = typeof(SettingController).GetMethod(currentMeta.methodNames[0]);
                            if (info != null)
                                info.Invoke(this, new object[] { labelControl });
                        }
                        break;
                    case ControlType.CustomPrefab:
                        // The prefab comes from the entry itself, and the whole GameObject is
                        // passed to the setup method, as SetRootPathControl and SetUpdaterModule
                        // expect.
                        go = Instantiate(currentMeta.customPrefab, tabContentParent);

                        if (currentMeta.methodNames.Length > 0 && !string.IsNullOrWhiteSpace(currentMeta.methodNames[0]))
                        {
                            MethodInfo info = typeof(SettingController).GetMethod(currentMeta.methodNames[0]);
                            if (info != null)
                                info.Invoke(this, new object[] { go });
                        }
                        break;
                    case ControlType.HintText:
                        // No object is instantiated for this type, so go stays null.
                        break;
                    default:
                        // Any enum value without a case aborts the rebuild of the remaining rows.
                        throw new ArgumentOutOfRangeException();
                }

                // Disables every Selectable in the row and greys all its Text; the three-argument
                // Color constructor gives alpha 1, so text stays opaque.
                if (!currentMeta.interactable)
                {
                    foreach (var selectable in go.GetComponentsInChildren<Selectable>())
                        selectable.interactable = false;

                    foreach (var text in go.GetComponentsInChildren<Text>())
                        text.color = new Color(0.5f, 0.5f, 0.5f);
                }
            }
        }
    }

    // Set Controls
    public void ClearTabs()
    {
        // Iterates backwards so DestroyImmediate, which removes children at once, does not shift
        // the indices still to visit; Destroy is not allowed in edit mode, hence DestroyImmediate
        // there.
        for (int i = mainCategoryTabParent.childCount - 1; i >= 0; i--)
        {
            if (!Application.isPlaying)
                DestroyImmediate(mainCategoryTabParent.transform.GetChild(i).gameObject);
            else
                Destroy(mainCategoryTabParent.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Options are built in the same order as the language list, so a dropdown index is also an
    /// index into languages.
    /// </summary>
    public void SetLauncherLanguageDropdown(Dropdown dropdown)
    {
        dropdown.ClearOptions();

        var languages = LauncherUtilities.GetLauncherAppLanguageList();

        List<Dropdown.OptionData> dropdownOptionList = new List<Dropdown.OptionData>();
        for (int i = 0; i < languages.Count; i++)
            dropdownOptionList.Add(new Dropdown.OptionData(LauncherUtilities.GetI2LanguageStringLocalizedName(languages[i])));

        dropdown.AddOptions(dropdownOptionList);

        if (Application.isPlaying)
        {
            // The current value is set before the listener is added, so showing the dropdown does
            // not call SetLauncherAppLanguage.
            dropdown.value = languages.IndexOf(LauncherManager.Instance?.CurrentPreferences?.launcherApplicationLanguage);
            dropdown.onValueChanged.RemoveAllListeners();
            dropdown.onValueChanged.AddListener((int index) => { LauncherManager.Instance.SetLauncherAppLanguage(languages[index]); });
        }
        else
            dropdown.value = 0;
    }

    public void SetAfterGameLaunchBehaviourToggleGroup(SettingToggleGroup toggleGroup)
    {
        // The index of each label is cast to AfterLaunchBehaviour, so this order must match that
        // enum's values 0, 1 and 2.
        List<string> labelKeyList = new List<string>
            { "Settings/prefOnGameLaunchBehavior_Exit", "Settings/prefOnGameLaunchBehavior_Minimize", "Settings/prefOnGameLaunchBehavior_KeepOpen" };

        // In edit mode the first option is shown and isPreview tells the group not to act on
        // changes.
        int defaultSelection = Application.isPlaying ? (int)LauncherManager.Instance.CurrentPreferences.afterLaunchBehaviour : 0;

        toggleGroup.Initialize(labelKeyList, defaultSelection, index =>
        {
            LauncherManager.Instance.SetAfterLaunchBehaviour((AfterLaunchBehaviour)index);
        }, isPreview: !Application.isPlaying);
    }

    public void SetCloseButtonBehaviourToggleGroup(SettingToggleGroup toggleGroup)
    {
        // Index 0 and 1 are cast to ExitButtonBehaviour, so the label order must match that enum.
        List<string> labelKeyList = new List<string> { "Settings/prefLauncherCloseButtonBehavior_Exit", "Settings/prefLauncherCloseButtonBehavior_Minimize" };

        int defaultSelection = Application.isPlaying ? (int)LauncherManager.Instance.CurrentPreferences.exitButtonBehaviour : 0;

        toggleGroup.Initialize(labelKeyList, defaultSelection, index =>
        {
            LauncherManager.Instance.SetCloseButtonBehaviour((ExitButtonBehaviour)index);
        }, isPreview: !Application.isPlaying);
    }

    public void SetAutoStartupToggle(Toggle toggle)
    {
        if (Application.isPlaying)
        {
            // SetIsOnWithoutNotify shows the stored preference without firing any listener already
            // on the toggle.
            toggle.SetIsOnWithoutNotify(LauncherManager.Instance.CurrentPreferences.launchAtStartup);
            toggle.onValueChanged.RemoveAllListeners();
            toggle.onValueChanged.AddListener(isOn => LauncherManager.Instance.SetAutoStartup(isOn));
        }
        else
        {
            // Edit-mode preview always shows the toggle as on.
            toggle.SetIsOnWithoutNotify(true);
        }
    }

    public void SetGameTextLanguageDropdown(Dropdown dropdown)
    {
        var languages = LauncherUtilities.GetGameLanguageList();
        // In edit mode the first language is shown, which requires a non-empty list.
        var currentLanguage = Application.isPlaying ? LauncherManager.Instance.CurrentPreferences.gameLanguage : languages[0];

        LauncherUtilities.SetLanguageDropdown(dropdown, languages, currentLanguage, language =>
        {
            if (!Application.isPlaying)
                return;

            // The stored language is captured before the prompt, since it only changes if Confirm
            // calls SetGameLanguage.
            string previousLanguage = LauncherManager.Instance.CurrentPreferences.gameLanguage;

            // Picking the already-stored language does nothing. Otherwise the change is only
            // applied on Confirm, and Cancel puts the dropdown back without firing its listener.
            if (language != LauncherManager.Instance.CurrentPreferences.gameLanguage)
            {
                EasyMessageBox.Show("Change game language may require to download additional files. Continue?", null, null, null, false, null,
                    "Confirm",
                    () => { LauncherManager.Instance.SetGameLanguage(language); }, null,
                    "Cancel",
                    () =>
                    {
                        dropdown.SetValueWithoutNotify(languages.FindIndex(x => x == previousLanguage));
                    }, null
                );
            }
        });
    }


    public void SetGameVoiceLanguageDropdown(Dropdown dropdown)
    {
        var languages = LauncherUtilities.GetAudioLanguageList();
        // Same flow as the text-language dropdown but backed by the audio language list and
        // preference, with the same prompt text.
        var currentLanguage = Application.isPlaying ? LauncherManager.Instance.CurrentPreferences.audioLanguage : languages[0];

        LauncherUtilities.SetLanguageDropdown(dropdown, languages, currentLanguage, language =>
        {
            if (!Application.isPlaying)
                return;

            // Captured before the prompt so Cancel can restore the dropdown to the audio language
            // stored before the change.
            string previousLanguage = LauncherManager.Instance.CurrentPreferences.audioLanguage;

            if (language != LauncherManager.Instance.CurrentPreferences.audioLanguage)
            {
                EasyMessageBox.Show("Change game language may require to download additional files. Continue?", null, null, null, false, null,
                    "Confirm",
                    () => { LauncherManager.Instance.SetAudioLanguage(language); }, null,
                    "Cancel",
                    () =>
                    {
                        dropdown.SetValueWithoutNotify(languages.FindIndex(x => x == previousLanguage));
                    }, null
                );
            }
        });
    }

    public void SetRootPathControl(GameObject rootPathControl)
    {
        // The custom prefab may lack a PathControl, in which case nothing is initialized.
        PathControl control = rootPathControl.GetComponent<PathControl>();
        if (control != null)
            control.Initialize();
    }

    public void SetAdditionalParamsInputField(InputFieldControl inputFieldControl)
    {
        // In play mode the field starts from the stored arguments and each submitted text is
        // saved; the preview gets empty text and a no-op callback.
        if (Application.isPlaying)
            inputFieldControl.Initialize(LauncherManager.Instance.CurrentPreferences.additionalArguments,
                text => { LauncherManager.Instance.SetAdditionalArguments(text); }
            );
        else
            inputFieldControl.Initialize("",
                text => { }
            );
    }

    public void SetLauncherVersionLabel(SingleLineLabelControl labelControl)
    {
        // The preview shows a fixed placeholder instead of reading LauncherManager.
        if (Application.isPlaying)
            labelControl.SetValue(LauncherManager.Instance.LocalLauncherVersion);
        else
            labelControl.SetValue("0.0.0(Test)");
    }

    public void SetPreLauncherVersionLabel(SingleLineLabelControl labelControl)
    {
        // Has no play-mode check and reads the bundled file version in edit mode as well.
        labelControl.SetValue(PreLauncherManager.GetBundledPreLauncherFileVersion());
    }

    public void SetUpdaterModule(GameObject updaterModule)
    {
        // Only clears the updater's label when the component is present.
        VersionUpdaterControl versionUpdater = updaterModule.GetComponent<VersionUpdaterControl>();
        if (versionUpdater != null)
            versionUpdater.SetControlLabel(string.Empty);
    }
    
    // Clear Content

    public void ClearTabContent()
    {
        // Same backward removal as ClearTabs, for the content rows of the selected tab.
        for (int i = tabContentParent.childCount - 1; i >= 0; i--)
        {
            if (!Application.isPlaying)
                DestroyImmediate(tabContentParent.transform.GetChild(i).gameObject);
            else
                Destroy(tabContentParent.transform.GetChild(i).gameObject);
        }
    }

    // Button Click Function

    public void OnButtonVerifyGameFiles()
    {
        LauncherManager.Instance.VerifyGameFiles();
    }

    public void OnButtonServiceTerms()
    {
        // Chooses the terms page by the launcher's language name; any name without a case falls
        // back to the English page.
        switch (LauncherManager.Instance.CurrentPreferences.launcherApplicationLanguage)
        {
            case "English":
                Application.OpenURL("https://www.launcher-site.example/en/service.html");
                break;
            case "Chinese (Simplified)":
                Application.OpenURL("https://www.launcher-site.example/zh-CN/service.html");
                break;
            case "Chinese (Traditional)":
                Application.OpenURL("https://www.launcher-site.example/zh-TW/service.html");
                break;
            default:
                Application.OpenURL("https://www.launcher-site.example/en/service.html");
                break;
        }
    }

    public void OnButtonPrivacyPolicy()
    {
        // Same language selection and English fallback as OnButtonServiceTerms, for the privacy
        // policy page.
        switch (LauncherManager.Instance.CurrentPreferences.launcherApplicationLanguage)
        {
            case "English":
                Application.OpenURL("https://www.launcher-site.example/en/policy.html");
                break;
            case "Chinese (Simplified)":
                Application.OpenURL("https://www.launcher-site.example/zh-CN/policy.html");
                break;
            case "Chinese (Traditional)":
                Application.OpenURL("https://www.launcher-site.example/zh-TW/policy.html");
                break;
            default:
                Application.OpenURL("https://www.launcher-site.example/en/policy.html");
                break;
        }
    }

    void OnPreferenceSaved()
    {
        // Killing a running notice lets rapid saves restart it instead of stacking tweens; Kill
        // does not run OnComplete.
        if (preferenceSavedTextSequence != null)
        {
            preferenceSavedTextSequence.Kill();
            preferenceSavedTextSequence = null;
        }

        preferenceSavedTextSequence = DOTween.Sequence();

        // Text is emptied and alpha zeroed so the fade and the typing effect both start from
        // nothing.
        preferenceSavedText.gameObject.SetActive(true);
        preferenceSavedText.text = string.Empty;

        // Set alpha to 0
        preferenceSavedText.color = new Color(preferenceSavedText.color.r, preferenceSavedText.color.g, preferenceSavedText.color.b, 0);

        // Fades in over 0.5 s while typing the localized text over 0.2 s, holds for
        // preferenceSavedTextDuration, then fades out over 0.5 s. With the default 2 s hold the
        // notice lasts 3 s.
        preferenceSavedTextSequence
            .Append(preferenceSavedText.DOFade(1, 0.5f))
            .Join(preferenceSavedText.DOText(ScriptLocalization.Settings.alertSettingsSaved, 0.2f))
            .AppendInterval(preferenceSavedTextDuration)
            .Append(preferenceSavedText.DOFade(0, 0.5f))
            .OnComplete(() =>
            {
                // Hides the text and drops the finished sequence so the next save starts fresh.
                preferenceSavedText.gameObject.SetActive(false);
                preferenceSavedTextSequence = null;
            });
    }
    
    public void OnBtnConfirm()
    {
        // Confirm only hides the panel; each control saves its own preference through
        // LauncherManager when it changes.
        Hide();
    }

    public void OnBtnExit()
    {
        Hide();
    }
}
