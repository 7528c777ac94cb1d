/*
 * Drives the launcher's install-location panel. It shows the chosen game and audio languages, lets
 * the user pick a folder, and enables Install only when a known required size fits in that drive's
 * free space. Show, OnBtnChangePath and OnBtnResetPath all go through SetSelectedPath, which
 * disables Install and starts a coroutine that measures the path text, reads free space and
 * re-checks the install conditions. The required size arrives separately through the
 * busy-indicator methods, which run the same check, so the button reflects whichever value came
 * last. OnBtnInstall hands the path to LauncherManager, reports a start event and closes the
 * panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using PBEXLauncher.Analytics;
using SFB;
using UnityEngine;
using UnityEngine.UI;
using Scene = UnityEngine.SceneManagement.Scene;

public class PathSelector : MonoBehaviour
{
    public static PathSelector Instance;
    public CanvasGroup panelGroup;
    public GameObject bg;
    public GameObject panel;
    public Button buttonInstall;
    public GameObject pathTipGroup;
    public Text pathTip;
    public Text pathText;
    public float showPathTipDelay = 1.0f;
    private bool isPathDisplayOmitted;
    
    public Button BtnChangeGameLanguage;
    public Text GameLanguageText;
    
    public Button BtnChangeAudioLanguage;
    public Text AudioLanguageText;
    
    public Text requiredSpaceText;
    public Text freeSpaceText;
    public Text freeSpaceLabelText;
    public Color freeSpaceNotEnoughColor;
    public GameObject busyIndicator;
    public GameObject resetPathButton;
    private long _requiredSpace;
    private long _freeSpace;
    private string _selectedPath;
    private Color _freeSpaceOriginalColor;
    private Vector3 _designScale;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogError("PathSelector already exists!");
            // Destroy(this) removes only this component, and the rest of Awake still runs on the
            // duplicate.
            Destroy(this);
        }

        bg.gameObject.SetActive(false);
        panel.SetActive(false);
        pathTipGroup.SetActive(false);
        // The label's starting colour is kept so ValidateInstallConditions can restore it after
        // showing the not-enough-space colour.
        _freeSpaceOriginalColor = freeSpaceLabelText.color;

        // The scale set in the scene is kept as the target that the show tween scales the panel
        // back to.
        _designScale = panel.transform.localScale;
        
        LanguageSelector.Instance?.Hide();
    }

    public void Show(string path, string selectedGameLanguage, string selectedAudioLanguage)
    {
        buttonInstall.interactable = false;
        
        GameLanguageText.text = LauncherUtilities.GetI2LanguageStringLocalizedName(selectedGameLanguage);
        AudioLanguageText.text = LauncherUtilities.GetI2LanguageStringLocalizedName(selectedAudioLanguage);
        
        SetSelectedPath(path);
        LauncherUtilities.TweenPanelShow(bg, panel, panelGroup, _designScale);
    }

    public void Hide()
    {
        // If both parts are already inactive, the panel is closed, so no hide tween is started
        // again.
        if (!bg.gameObject.activeSelf && !panel.activeSelf)
        {
            return;
        }
        
        LauncherUtilities.TweenPanelHide(bg, panel, panelGroup);
    }

    public void OnBtnClose()
    {
        Hide();
    }

    public void OnBtnInstall()
    {
        LauncherManager.Instance.BeginFullInstallToPath(_selectedPath);
        LauncherManager.Instance.ReportEvent(
            new DownloadStartedEvent(
                Application.version,
                LauncherManager.Instance.CurrentInfoServerSettings.pc_version,
                LauncherManager.Instance.CurrentTag,
                _selectedPath,
                LocalizationManager.CurrentLanguage,
                LauncherManager.Instance.CurrentPreferences.gameLanguage,
                LauncherManager.Instance.CurrentPreferences.audioLanguage));
        AppsFlyerReporter.Instance.OnSendEvent("downloadstart_launcher");
        
        OnBtnClose();
    }

    public void OnBtnChangePath()
    {
        // Install is disabled while the folder dialog is open. On cancel it gets back its earlier
        // state; on a pick, SetSelectedPath decides it again.
        bool originalInteractable = buttonInstall.interactable;
        buttonInstall.interactable = false;

        StandaloneFileBrowser.OpenFolderPanelAsync("Select Folder", _selectedPath, false, (string[] paths) =>
        {
            if (paths.Length == 0)
            {
                Debug.Log("No path selected");
                buttonInstall.interactable = originalInteractable;
                return;
            }
            
            SetSelectedPath(paths[0]);
        });
    }

    public void OnPathTextPointerEnter()
    {
        if (isPathDisplayOmitted)
        {
            pathTipGroup.SetActive(true);
        }
    }

    public void OnPathTextPointerExit()
    {
        pathTipGroup.SetActive(false);
    }

    public void OnBtnChangeGameLanguage()
    {
        var supportedGameLanguages = LauncherUtilities.GetGameLanguageList();
        // If the stored preference is not in the list, the selector opens on the first entry.
        int index = supportedGameLanguages.IndexOf(LauncherManager.Instance.CurrentPreferences.gameLanguage);
        if (index == -1)
        {
            index = 0;
        }
        
        LanguageSelector.Instance.Show(
            supportedGameLanguages,
            OnGameLanguageSelected,
            index);
    }

    public void OnBtnChangeAudioLanguage()
    {
        var supportedAudioLanguages = LauncherUtilities.GetAudioLanguageList();
        int index = supportedAudioLanguages.IndexOf(LauncherManager.Instance.CurrentPreferences.audioLanguage);
        if (index == -1)
        {
            index = 0;
        }
        
        LanguageSelector.Instance.Show(
            supportedAudioLanguages,
            OnAudioLanguageSelected,
            index);
    }

    private void OnGameLanguageSelected(List<string> selection)
    {
        LauncherManager.Instance.SetGameLanguage(selection[0]);
        // The label is read back from the preferences rather than from the selection, so it shows
        // what SetGameLanguage actually stored.
        GameLanguageText.text = LauncherUtilities.GetI2LanguageStringLocalizedName(LauncherManager.Instance.CurrentPreferences.gameLanguage);
    }

    private void OnAudioLanguageSelected(List<string> selection)
    {
        LauncherManager.Instance.SetAudioLanguage(selection[0]);
        AudioLanguageText.text = LauncherUtilities.GetI2LanguageStringLocalizedName(LauncherManager.Instance.CurrentPreferences.audioLanguage);
    }

    private void SetSelectedPath(string path)
    {
        buttonInstall.interactable = false;
        _selectedPath = path;
        pathText.text = path;
        pathTip.text = path;
        StartCoroutine(ValidateSelectedPath(path));
    }

    private IEnumerator ValidateSelectedPath(string path)
    {
        // Waiting for the end of the frame and forcing a canvas update lets the text generator lay
        // out the new path before its visible characters are counted.
        yield return new WaitForEndOfFrame();
        Canvas.ForceUpdateCanvases();
        
        // For example, a 60-character path of which 42 fit in the box makes the display count as
        // omitted, so hovering shows the full-path tip.
        if (pathText.cachedTextGenerator.characterCountVisible < path.Length)
        {
            pathText.text = path;

            isPathDisplayOmitted = true;
        }
        else
        {
            isPathDisplayOmitted = false;
        }

        resetPathButton.SetActive(path != LauncherManager.Instance.DefaultRootPath);

        // The first three characters are taken as the drive root, e.g. "D:\Games\X" gives "D:\".
        string mountedDrive = path.Substring(0, 3);
        // The reading is multiplied by 1024 × 1024, so 500 becomes 524,288,000.
        _freeSpace = SimpleDiskUtils.DiskUtils.CheckAvailableSpace(mountedDrive) * 1024 * 1024;
        freeSpaceText.text = LauncherUtilities.GetFileSizeStringWithSuffix(_freeSpace, 2);
        
        ValidateInstallConditions();
    }

    private void ValidateInstallConditions()
    {
        // Install is enabled only when both sizes are known (above zero) and the required size is
        // strictly smaller. For example, 10 GB needed with 8 GB free is refused.
        if (_requiredSpace > 0 && 
            _freeSpace > 0 &&
            (_requiredSpace < _freeSpace))
        {
            buttonInstall.interactable = true;
            freeSpaceText.color = _freeSpaceOriginalColor;
            freeSpaceLabelText.color = _freeSpaceOriginalColor;
        }
        else
        {
            buttonInstall.interactable = false;

            // The warning colour appears only when a known required size exceeds free space,
            // including when free space reads as zero. Equal sizes or an unknown required size
            // disable Install but leave the colours as they were.
            if (_requiredSpace > 0 && _requiredSpace > _freeSpace)
            {
                // Not enough free space!
                freeSpaceText.color = freeSpaceNotEnoughColor;
                freeSpaceLabelText.color = freeSpaceNotEnoughColor;
            }
        }
    }

    public void OnBtnResetPath()
    {
        SetSelectedPath(LauncherManager.Instance.DefaultRootPath);
    }

    public void BeginRequiredSpaceBusyIndicator()
    {
        // Setting the required size to zero marks it as unknown, which keeps Install disabled
        // until the size arrives.
        _requiredSpace = 0;
        busyIndicator.SetActive(true);
        requiredSpaceText.gameObject.SetActive(false);
        ValidateInstallConditions();
    }

    public void EndRequiredSpaceBusyIndicator(long requiredSpace)
    {
        _requiredSpace = requiredSpace;
        busyIndicator.SetActive(false);
        requiredSpaceText.text = LauncherUtilities.GetFileSizeStringWithSuffix(requiredSpace, 2);
        requiredSpaceText.gameObject.SetActive(true);
        ValidateInstallConditions();
    }

    public void EndRequiredSpaceBusyIndicator(string errorMessage)
    {
        Debug.LogError(errorMessage);
    }
}
