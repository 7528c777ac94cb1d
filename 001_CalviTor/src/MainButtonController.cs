/*
 * Drives the look of the launcher's main round button from a stored LauncherStates value. SetState
 * and the progress, speed and time setters only store values. Update re-applies the whole look
 * from them every frame: interactable buttons, rim scale, circle icon or percentage, caption or
 * two text lines, and the progress bar. Init must run first to wire the main click to
 * LauncherManager and fill the context dropdown. Pointer flags swap the download text for a pause
 * prompt when enablePause is set, and LateUpdate matches the caption's alpha to the button
 * renderer.
 */
using System;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Screen = UnityEngine.Device.Screen;

public class MainButtonController : MonoBehaviour
{
    /// <summary>
    /// Picks how Update splits the download info over the two text lines while downloading.
    /// </summary>
    public enum ProgressLayout
    {
        Speed_SizeProgress,
        SpeedSizeProgress_RemainTime
    }

    /// <summary>
    /// Mutually exclusive contents of the circle; SetCircularDisplayContent turns on exactly one of
    /// them.
    /// </summary>
    private enum CircularDisplayContent
    {
        ProgressText,
        IconDownload,
        IconLaunchGame,
        IconUpdate,
        IconPause,
        IconBusy
    }

    private enum MainButtonTextLayout
    {
        MainCaption,
        MultiLine
    }

    /// <summary>
    /// When set, the main button is made clickable during downloads, and hovering over it shows a
    /// pause prompt and a pause icon.
    /// </summary>
    public bool enablePause;

    public ProgressLayout progressLayout = ProgressLayout.SpeedSizeProgress_RemainTime;
    public MainButtonDrawer mainButtonDrawer;
    public Button mainButton;
    public Button contextButton;
    public Dropdown mainContextDropdown;
    public GameObject glow;
    public TextMeshProUGUI progressPercentage;
    public Image progressBar;
    public Image coreLight;
    public Transform circularBg;
    /// <summary>
    /// The rim tweens between circularBgScaleClose and circularBgScaleOpen over this many seconds.
    /// </summary>
    public float circularBgTweenDuration = 0.5f;
    public float circularBgScaleClose = 0.9f;
    public float circularBgScaleOpen = 1f;
    /// <summary>
    /// The running rim tween, which is killed before a new one starts so two scale tweens never run
    /// at once.
    /// </summary>
    private Tweener _circularBgTween;
    /// <summary>
    /// The rim direction last requested; it lets the per-frame OpenRim and CloseRim calls start a
    /// tween only when the direction changes.
    /// </summary>
    private bool _isCircularBgOpen;
    /// <summary>
    /// Its alpha is copied to the caption text in each LateUpdate.
    /// </summary>
    public CanvasRenderer mainBtnRenderer;
    private bool _isPointerOverMainButton;

    public GameObject iconDownload;
    public GameObject iconLaunchGame;
    public GameObject iconUpdate;
    public GameObject iconPause;
    public GameObject iconBusy;

    public Text mainCaptionText;
    public Text line1Text;
    public Text line2Text;

    /// <summary>
    /// Download info shown until the setters overwrite it; progress is a fraction from 0 to 1, so
    /// 0.51 reads as 51%.
    /// </summary>
    private float _infoDownloadProgress = 0.51f;
    private string _infoFileSizeProgress = "(120MB/2.3GB)";
    private string _infoDownloadSpeed = "1.2MB/s";
    private string _infoRemainTime = "1m 23s";

    /// <summary>
    /// Only set through SetState; Update renders from it every frame.
    /// </summary>
    private LauncherStates _currentState;

    private Localize _mainCaptionTextLocalize;

    private void Awake()
    {
        // Cached here because Update sets the caption's localization term every frame.
        _mainCaptionTextLocalize = mainCaptionText.GetComponent<Localize>();
    }

    public void Init()
    {
        mainButtonDrawer.Init();
        // Neither click list is cleared first, so each Init call adds one more listener to both
        // buttons.
        mainButton.onClick.AddListener(OnMainButtonClick);
        contextButton.onClick.AddListener(() =>
        {
            // Dropdown raises onValueChanged only when the value changes. Adding a fourth option
            // and selecting it at index 3 fires a change that the switch ignores. Removing the
            // option then leaves the value on an index none of the three real entries has. Picking
            // any entry, even the one picked last time, then counts as a change and runs its
            // action.
            mainContextDropdown.AddOptions(new System.Collections.Generic.List<string>() { "Temp" });
            mainContextDropdown.value = 3;
            mainContextDropdown.options.RemoveAt(3);
            mainContextDropdown.Show();
        });

        // The order here sets the ids the switch below maps: 0 changes the language, 1 verifies
        // the files and 2 opens the game folder.
        var entries = new System.Collections.Generic.List<string>
        {
            ScriptLocalization.Settings.operationChangeLanguage,
            ScriptLocalization.Settings.operationVerifyGameFiles,
            ScriptLocalization.Settings.operationOpenGameFiles
        };
        mainContextDropdown.ClearOptions();
        mainContextDropdown.AddOptions(entries);
        mainContextDropdown.onValueChanged.RemoveAllListeners();
        mainContextDropdown.onValueChanged.AddListener(id =>
        {
            switch (id)
            {
                case 0:
                    OnContextMenuChangeGameLanguage();
                    break;
                case 1:
                    OnContextMenuVerifyGameFiles();
                    break;
                case 2:
                    OnContextMenuOpenGameFolder();
                    break;
            }
        });

        // Starts open at full scale with no tween, so the first CloseRim animates from open to
        // closed.
        _isCircularBgOpen = true;
        circularBg.localScale = Vector3.one * circularBgScaleOpen;

        _isPointerOverMainButton = false;
    }

    /// <summary>
    /// Re-applies the full look for the current state every frame rather than only when the state
    /// changes, so new download numbers and hover changes show without extra calls. A state with no
    /// case throws ArgumentOutOfRangeException.
    /// </summary>
    private void Update()
    {
        switch (_currentState)
        {
            case LauncherStates.LauncherApplicationStarted:
                DisableMainButton();
                EnableContextButton();
                CloseRim();
                SetCircularDisplayContent(CircularDisplayContent.IconLaunchGame);
                SetMainButtonTextLayout(MainButtonTextLayout.MainCaption);
                HideCircularProgressBar();
                _mainCaptionTextLocalize.SetTerm("Updater/textStartGame");
                break;
            case LauncherStates.FetchingRemoteConfig:
                DisableMainButton();
                DisableContextButton();
                CloseRim();
                SetCircularDisplayContent(CircularDisplayContent.IconBusy);
                SetMainButtonTextLayout(MainButtonTextLayout.MainCaption);
                HideCircularProgressBar();
                _mainCaptionTextLocalize.SetTerm("Updater/textCheckingShort");
                break;
            case LauncherStates.CheckingFilesForUpdate:
                DisableMainButton();
                DisableContextButton();
                CloseRim();
                SetCircularDisplayContent(CircularDisplayContent.IconBusy);
                SetMainButtonTextLayout(MainButtonTextLayout.MainCaption);
                HideCircularProgressBar();
                _mainCaptionTextLocalize.SetTerm("Updater/textVerifyingFilesShort");
                break;
            // The main button is turned on here only when enablePause is set; otherwise its
            // interactable flag keeps whatever value was last set.
            case LauncherStates.DownloadingFiles:
                if (enablePause)
                {
                    EnableMainButton();
                }

                DisableContextButton();
                ShowCircularProgressBar();
                UpdateProgressDisplay();
                OpenRim();
                SetMainButtonTextLayout(MainButtonTextLayout.MultiLine);
                switch (progressLayout)
                {
                    case ProgressLayout.Speed_SizeProgress:
                        line1Text.text = $"{_infoDownloadSpeed}";
                        if (enablePause)
                        {
                            if (_isPointerOverMainButton)
                            {
                                line2Text.text = ScriptLocalization.Updater.textPauseDownload;
                                SetCircularDisplayContent(CircularDisplayContent.IconPause);
                            }
                            else
                            {
                                line2Text.text = $"{_infoFileSizeProgress}";
                                SetCircularDisplayContent(CircularDisplayContent.ProgressText);
                            }
                        }
                        else
                        {
                            line2Text.text = $"{_infoFileSizeProgress}";
                            SetCircularDisplayContent(CircularDisplayContent.ProgressText);
                        }

                        break;
                    case ProgressLayout.SpeedSizeProgress_RemainTime:
                        line1Text.text = _infoDownloadSpeed + " " + _infoFileSizeProgress;
                        if (enablePause)
                        {
                            if (_isPointerOverMainButton)
                            {
                                line2Text.text = ScriptLocalization.Updater.textPauseDownload;
                                SetCircularDisplayContent(CircularDisplayContent.IconPause);
                            }
                            else
                            {
                                line2Text.text = $"{_infoRemainTime}";
                                SetCircularDisplayContent(CircularDisplayContent.ProgressText);
                            }
                        }
                        else
                        {
                            line2Text.text = $"{_infoRemainTime}";
                            SetCircularDisplayContent(CircularDisplayContent.ProgressText);
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                break;
            // Keeps the bar and percentage at the last progress value while the text asks to
            // continue and the circle shows the download icon.
            case LauncherStates.DownloadPaused:
                EnableMainButton();
                DisableContextButton();
                ShowCircularProgressBar();
                UpdateProgressDisplay();
                OpenRim();
                SetMainButtonTextLayout(MainButtonTextLayout.MultiLine);
                line1Text.text = ScriptLocalization.Updater.textPaused;
                line2Text.text = ScriptLocalization.Updater.textPressToContinue;
                SetCircularDisplayContent(CircularDisplayContent.IconDownload);
                break;
            case LauncherStates.WaitingToLaunchGame:
                EnableMainButton();
                EnableContextButton();
                HideCircularProgressBar();
                CloseRim();
                SetMainButtonTextLayout(MainButtonTextLayout.MainCaption);
                _mainCaptionTextLocalize.SetTerm("Updater/textStartGame");
                SetCircularDisplayContent(CircularDisplayContent.IconLaunchGame);
                break;
            case LauncherStates.LaunchingGame:
                DisableMainButton();
                DisableContextButton();
                HideCircularProgressBar();
                CloseRim();
                SetCircularDisplayContent(CircularDisplayContent.IconBusy);
                SetMainButtonTextLayout(MainButtonTextLayout.MainCaption);
                _mainCaptionTextLocalize.SetTerm("Updater/textLaunchingShort");
                break;
            case LauncherStates.GameRunning:
                DisableMainButton();
                DisableContextButton();
                HideCircularProgressBar();
                CloseRim();
                SetCircularDisplayContent(CircularDisplayContent.IconBusy);
                SetMainButtonTextLayout(MainButtonTextLayout.MainCaption);
                _mainCaptionTextLocalize.SetTerm("Updater/textGameRunning");
                break;
            case LauncherStates.GameExited:
                EnableMainButton();
                EnableContextButton();
                HideCircularProgressBar();
                CloseRim();
                SetCircularDisplayContent(CircularDisplayContent.IconLaunchGame);
                SetMainButtonTextLayout(MainButtonTextLayout.MainCaption);
                _mainCaptionTextLocalize.SetTerm("Updater/textStartGame");
                break;
            case LauncherStates.Error:
                DisableMainButton();
                DisableContextButton();
                HideCircularProgressBar();
                CloseRim();
                SetCircularDisplayContent(CircularDisplayContent.IconBusy);
                SetMainButtonTextLayout(MainButtonTextLayout.MainCaption);
                _mainCaptionTextLocalize.SetTerm("Updater/textError");
                break;
            case LauncherStates.FetchingFullInstallSize:
                DisableMainButton();
                DisableContextButton();
                CloseRim();
                SetCircularDisplayContent(CircularDisplayContent.IconBusy);
                SetMainButtonTextLayout(MainButtonTextLayout.MainCaption);
                HideCircularProgressBar();
                _mainCaptionTextLocalize.SetTerm("Updater/textCheckingShort");
                break;
            case LauncherStates.WaitingToStartInstall:
                EnableMainButton();
                EnableMainButton();
                CloseRim();
                SetCircularDisplayContent(CircularDisplayContent.IconDownload);
                SetMainButtonTextLayout(MainButtonTextLayout.MainCaption);
                HideCircularProgressBar();
                _mainCaptionTextLocalize.SetTerm("Updater/textInstallGame");
                break;
            case LauncherStates.WaitingToStartUpdate:
                EnableMainButton();
                EnableContextButton();
                CloseRim();
                SetCircularDisplayContent(CircularDisplayContent.IconUpdate);
                SetMainButtonTextLayout(MainButtonTextLayout.MainCaption);
                HideCircularProgressBar();
                _mainCaptionTextLocalize.SetTerm("Updater/textUpdateGame");
                break;
            case LauncherStates.InitiatingLauncherCore:
                DisableMainButton();
                DisableContextButton();
                CloseRim();
                SetCircularDisplayContent(CircularDisplayContent.IconBusy);
                SetMainButtonTextLayout(MainButtonTextLayout.MainCaption);
                HideCircularProgressBar();
                _mainCaptionTextLocalize.SetTerm("Updater/textInitializing");
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Runs after the switch so it sees the interactable flag just set: the core light shows
        // only while the pointer is over an enabled main button.
        coreLight.gameObject.SetActive(_isPointerOverMainButton && mainButton.interactable);
    }

    private void LateUpdate()
    {
        // Runs after Update and animation each frame, so the caption fades along with the button's
        // renderer; the component lookup happens every frame.
        mainCaptionText.GetComponent<CanvasRenderer>().SetAlpha(mainBtnRenderer.GetColor().a);
    }

    private void OnContextMenuChangeGameLanguage()
    {
        SettingController.Instance.Show(1);
    }

    private void OnContextMenuVerifyGameFiles()
    {
        LauncherManager.Instance.VerifyGameFiles();
    }

    private void OnContextMenuOpenGameFolder()
    {
        Application.OpenURL("file:///" + LauncherManager.Instance.CurrentPreferences.rootPath);
    }

    /// <summary>
    /// Outside play mode the call only logs a warning. The new state takes effect on the next
    /// Update, not at once.
    /// </summary>
    public void SetState(LauncherStates state)
    {
        if (!Application.isPlaying)
        {
            Debug.LogWarning("SetState can only be called in play mode!");
            return;
        }

        _currentState = state;
    }

    /// <summary>
    /// progress is used as a fraction from 0 to 1 for both the percentage and the bar fill;
    /// fileSizeProgress is shown as it is on a text line.
    /// </summary>
    public void SetDownloadingProgress(float progress, string fileSizeProgress)
    {
        _infoDownloadProgress = progress;
        _infoFileSizeProgress = fileSizeProgress;
    }

    public void SetDownloadingSpeed(string downloadSpeed)
    {
        _infoDownloadSpeed = downloadSpeed;
    }

    public void SetRemainTime(string remainTime)
    {
        _infoRemainTime = remainTime;
    }

    /// <summary>
    /// Returns early when the rim is already open, so Update can call this every frame without
    /// restarting the tween. Otherwise it scales the rim from its current scale to
    /// circularBgScaleOpen, which with the defaults is 0.9 to 1 over 0.5 s, easing out.
    /// </summary>
    private void OpenRim()
    {
        if (_isCircularBgOpen)
        {
            return;
        }

        _isCircularBgOpen = true;
        _circularBgTween?.Kill();
        _circularBgTween = circularBg.DOScale(circularBgScaleOpen, circularBgTweenDuration).SetEase(Ease.OutQuad);
    }

    /// <summary>
    /// Mirrors OpenRim toward circularBgScaleClose; killing the running tween first lets a close
    /// interrupt a half-finished open from its current scale.
    /// </summary>
    private void CloseRim()
    {
        if (!_isCircularBgOpen)
        {
            return;
        }

        _isCircularBgOpen = false;
        _circularBgTween?.Kill();
        _circularBgTween = circularBg.DOScale(circularBgScaleClose, circularBgTweenDuration).SetEase(Ease.OutQuad);
    }

    /// <summary>
    /// Update reads this flag on the next frame for the pause prompt and the core light.
    /// </summary>
    public void OnPointerEnterMainButton()
    {
        _isPointerOverMainButton = true;
    }

    public void OnPointerExitMainButton()
    {
        _isPointerOverMainButton = false;
    }

    /// <summary>
    /// MainCaption shows only the single localized caption; MultiLine shows only the two free-text
    /// lines.
    /// </summary>
    private void SetMainButtonTextLayout(MainButtonTextLayout layout)
    {
        switch (layout)
        {
            case MainButtonTextLayout.MainCaption:
                mainCaptionText.gameObject.SetActive(true);
                line1Text.gameObject.SetActive(false);
                line2Text.gameObject.SetActive(false);
                break;
            case MainButtonTextLayout.MultiLine:
                mainCaptionText.gameObject.SetActive(false);
                line1Text.gameObject.SetActive(true);
                line2Text.gameObject.SetActive(true);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(layout), layout, null);
        }
    }

    /// <summary>
    /// The glow follows the interactable flag, turning on and off together with it.
    /// </summary>
    private void EnableMainButton()
    {
        mainButton.interactable = true;
        glow.SetActive(true);
    }

    private void DisableMainButton()
    {
        mainButton.interactable = false;
        glow.SetActive(false);
    }

    private void EnableContextButton()
    {
        contextButton.interactable = true;
    }

    private void DisableContextButton()
    {
        contextButton.interactable = false;
    }

    /// <summary>
    /// FloorToInt rounds down, so 0.516 becomes 51 and 0.999 shows 99 until progress reaches 1. The
    /// size tag is TextMeshPro rich text that draws the percent sign at size 14. fillAmount uses
    /// the same fraction for the bar.
    /// </summary>
    private void UpdateProgressDisplay()
    {
        var percentage = Mathf.FloorToInt(_infoDownloadProgress * 100);
        progressPercentage.text = $"{percentage}<size=14>%</size>";

        progressBar.fillAmount = _infoDownloadProgress;
    }

    private void ShowCircularProgressBar()
    {
        progressBar.gameObject.SetActive(true);
    }

    private void HideCircularProgressBar()
    {
        progressBar.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each case turns on exactly one of the six visuals, the percentage text or one of the five
    /// icons, and turns the other five off.
    /// </summary>
    private void SetCircularDisplayContent(CircularDisplayContent content)
    {
        switch (content)
        {
            case CircularDisplayContent.ProgressText:
                progressPercentage.gameObject.SetActive(true);
                iconDownload.SetActive(false);
                iconLaunchGame.SetActive(false);
                iconUpdate.SetActive(false);
                iconPause.SetActive(false);
                iconBusy.SetActive(false);
                break;
            case CircularDisplayContent.IconDownload:
                progressPercentage.gameObject.SetActive(false);
                iconDownload.SetActive(true);
                iconLaunchGame.SetActive(false);
                iconUpdate.SetActive(false);
                iconPause.SetActive(false);
                iconBusy.SetActive(false);
                break;
            case CircularDisplayContent.IconLaunchGame:
                progressPercentage.gameObject.SetActive(false);
                iconDownload.SetActive(false);
                iconLaunchGame.SetActive(true);
                iconUpdate.SetActive(false);
                iconPause.SetActive(false);
                iconBusy.SetActive(false);
                break;
            case CircularDisplayContent.IconUpdate:
                progressPercentage.gameObject.SetActive(false);
                iconDownload.SetActive(false);
                iconLaunchGame.SetActive(false);
                iconUpdate.SetActive(true);
                iconPause.SetActive(false);
                iconBusy.SetActive(false);
                break;
            case CircularDisplayContent.IconPause:
                progressPercentage.gameObject.SetActive(false);
                iconDownload.SetActive(false);
                iconLaunchGame.SetActive(false);
                iconUpdate.SetActive(false);
                iconPause.SetActive(true);
                iconBusy.SetActive(false);
                break;
            case CircularDisplayContent.IconBusy:
                progressPercentage.gameObject.SetActive(false);
                iconDownload.SetActive(false);
                iconLaunchGame.SetActive(false);
                iconUpdate.SetActive(false);
                iconPause.SetActive(false);
                iconBusy.SetActive(true);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(content), content, null);
        }
    }

    /// <summary>
    /// Logs the click and forwards it to LauncherManager.
    /// </summary>
    private void OnMainButtonClick()
    {
        Debug.Log("MainButtonClicked");
        LauncherManager.Instance.OnMainButtonClick();
    }
}
