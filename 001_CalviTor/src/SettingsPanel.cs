/*
 * Shows and hides the launcher settings panel and edits a working copy of the launcher preferences
 * through its dropdowns, input field and toggle. Show fills the controls from the given
 * preferences and takes the copy; the handlers then write into that copy, and only the confirm
 * button hands it to LauncherManager after hiding the panel. Game and audio language changes pass
 * through a confirm box first, while the launcher language is also applied to the launcher at
 * once.
 */
using System.Collections.Generic;
using SolteVo.UI;
using PBEXLauncher.Common;
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanel : MonoBehaviour
{
    /// <summary>
    /// Set to whichever panel ran Awake last.
    /// </summary>
    public static SettingsPanel Instance;

    public CanvasGroup panelGroup;
    public GameObject bg;
    public GameObject panel;

    public Button buttonConfirm;
    public Button buttonValidateGameFiles;
    public Dropdown launcherApplicationLanguageDropdown;
    public Dropdown gameLanguageDropdown;
    public Dropdown audioLanguageDropdown;
    public InputField additionalArgumentsInputField;
    public Toggle keepLauncherOpenToggle;

    private LauncherPreferences _selectedPreferences;

    /// <summary>
    /// True only when both the backdrop and the panel are active in the hierarchy.
    /// </summary>
    public bool IsVisible => bg.activeInHierarchy && panel.activeInHierarchy;

    private void Awake()
    {
        Instance = this;

        // The handlers wired here write into _selectedPreferences, so they rely on Show having
        // been called with preferences first.
        buttonConfirm.onClick.AddListener(OnButtonConfirm);
        buttonValidateGameFiles.onClick.AddListener(OnButtonValidateGameFiles);
        additionalArgumentsInputField.onValueChanged.AddListener(OnAdditionalArgumentsChanged);
        additionalArgumentsInputField.onEndEdit.AddListener(OnAdditionalArgumentsEndEdit);
        keepLauncherOpenToggle.onValueChanged.AddListener(OnKeepLauncherOpenToggleChanged);
    }

    public void Show(LauncherPreferences preferences = null)
    {
        // Outside play mode no tween runs, so the objects are switched on directly.
        if (Application.isPlaying)
        {
            LauncherUtilities.TweenPanelShow(bg, panel, panelGroup, Vector3.one);
        }
        else
        {
            bg.gameObject.SetActive(true);
            panel.SetActive(true);
        }

        // With no preferences the panel only opens; the controls and the working copy keep what
        // they had.
        if (preferences is not null)
        {
            // The working object every handler edits; Confirm hands this object, not the
            // preferences argument, to LauncherManager.
            _selectedPreferences = LauncherPreferences.GetCopy(preferences);

            List<string> launcherAppLanguageList = LauncherUtilities.GetLauncherAppLanguageList();

            LauncherUtilities.SetLanguageDropdown(launcherApplicationLanguageDropdown, launcherAppLanguageList, preferences.launcherApplicationLanguage, l =>
            {
                // Stored in the working copy and also applied to the launcher right away, before
                // Confirm.
                _selectedPreferences.launcherApplicationLanguage = l;
                LauncherManager.Instance.SetLauncherAppLanguage(l);
            });

            List<string> gameLanguageList = LauncherUtilities.GetGameLanguageList();

            LauncherUtilities.SetLanguageDropdown(gameLanguageDropdown, gameLanguageList, preferences.gameLanguage, l =>
            {
                // Compared with the working copy's language; only a choice accepted in the box is
                // stored.
                if (l != _selectedPreferences.gameLanguage)
                {
                    // Cancel puts the dropdown back on the working copy's language without firing
                    // the handler; FindIndex gives -1 if that language is not in the list.
                    EasyMessageBox.Show(
                        "Change game language may require to download additional files. Continue?", null, null, null, false, null,
                        "Confirm",
                        () =>
                        {
                            _selectedPreferences.gameLanguage = l;
                        },
                        null,
                        "Cancel",
                        () => gameLanguageDropdown.SetValueWithoutNotify(gameLanguageList.FindIndex(x => x == _selectedPreferences.gameLanguage)));
                }
            });

            List<string> audioLanguageList = LauncherUtilities.GetAudioLanguageList();

            // Same confirm-or-revert flow as the game language dropdown.
            LauncherUtilities.SetLanguageDropdown(audioLanguageDropdown, audioLanguageList, preferences.audioLanguage, l => {
                if (l != _selectedPreferences.audioLanguage)
                {
                    EasyMessageBox.Show(
                        "Change audio language may require to download additional files. Continue?", null, null, null, false, null,
                        "Confirm",
                        () =>
                        {
                            _selectedPreferences.audioLanguage = l;
                        },
                        null,
                        "Cancel",
                        () => audioLanguageDropdown.SetValueWithoutNotify(audioLanguageList.FindIndex(x => x == _selectedPreferences.audioLanguage)));
                }
            });

            // Both set without notify so loading the values does not run the handlers that write
            // into the copy.
            additionalArgumentsInputField.SetTextWithoutNotify(preferences.additionalArguments);

            keepLauncherOpenToggle.SetIsOnWithoutNotify(preferences.afterLaunchBehaviour == AfterLaunchBehaviour.KeepLauncherOpen);
        }
    }

    public void Hide()
    {
        if (Application.isPlaying)
        {
            LauncherUtilities.TweenPanelHide(bg, panel, panelGroup);
        }
        else
        {
            bg.gameObject.SetActive(false);
            panel.SetActive(false);
        }
    }

    private void OnButtonConfirm()
    {
        // Hides first, then passes the working copy on; Hide does not clear it, so a later Show
        // with null preferences keeps editing the same object.
        Hide();

        LauncherManager.Instance.UpdatePreferences(_selectedPreferences);
    }

    private void OnButtonValidateGameFiles()
    {
        LauncherManager.Instance.VerifyGameFiles();
    }
    
    private void OnAdditionalArgumentsChanged(string value)
    {
        _selectedPreferences.additionalArguments = value;
    }

    /// <summary>
    /// Every keystroke already updates the copy; the end of an edit stores the final text again.
    /// </summary>
    private void OnAdditionalArgumentsEndEdit(string value)
    {
        _selectedPreferences.additionalArguments = value;
    }

    private void OnKeepLauncherOpenToggleChanged(bool value)
    {
        // Off maps to close or minimize, whichever the close button is set to (same enum values).
        _selectedPreferences.afterLaunchBehaviour = value ? AfterLaunchBehaviour.KeepLauncherOpen : (AfterLaunchBehaviour)_selectedPreferences.exitButtonBehaviour;
    }
}
