/*
 * Runs the launcher's custom title bar: it keeps one instance, makes the window frameless outside
 * the editor, sets a starting window size, and wires the media toggles and the settings, minimize,
 * maximize and close buttons. The maximize button tracks its own maximized flag and swaps its
 * icons, and close either minimizes or quits depending on the stored exit preference.
 */
using PBEXLauncher.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TitleBarUtility : MonoBehaviour
{
    public static TitleBarUtility Instance;

    public ToggleButton videoToggle;
    public ToggleButton bgmToggle;
    public Button settingsButton;
    public Button minimizeButton;
    public Button maximizeButton;
    public GameObject iconMaximize;
    public GameObject iconRestore;
    public Button closeButton;

    private bool _borderlessWindowRefreshed;
    private bool _isMaximized;
    private int _frameCount;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second copy destroys its whole GameObject at once, keeping the first as Instance.
            DestroyImmediate(gameObject);
        }
    }

    private void Start()
    {

        if (!Application.isEditor)
        {
            BorderlessWindow.SetFramelessWindow();
        }
        
        // Scales 1200x675 by dpi/96 in a window; e.g. 120 dpi gives 1500x844 (843.75 rounded),
        // while a dpi of 20 or less keeps 1200x675.
        Screen.SetResolution(Mathf.RoundToInt(1200 * (Screen.dpi > 20 ? Screen.dpi/96 : 1)), Mathf.RoundToInt(675 * (Screen.dpi > 20 ? Screen.dpi / 96 : 1)), false);

        InitButtons();

        // The window is taken as restored at start, so the flag and icons begin in that state.
        _isMaximized = false;
        iconMaximize.SetActive(true);
        iconRestore.SetActive(false);
    }

    private void Update()
    {
        if (!Application.isEditor)
        {
            // Applies the frameless style a second time, once, on the third Update, and never
            // again after.
            if (!_borderlessWindowRefreshed)
            {
                _frameCount++;
                if (_frameCount > 2)
                {
                    BorderlessWindow.SetFramelessWindow();
                    _borderlessWindowRefreshed = true;
                }
            }
        }
    }

    private void InitButtons()
    {
        // OnToggle is a plain delegate field, so these handlers are added to any already set.
        videoToggle.OnToggle += on => MediaController.Instance.OnVideoToggle(on);
        bgmToggle.OnToggle += on => MediaController.Instance.OnBgmToggle(on);
        settingsButton.onClick.AddListener(OnSettingBtnClick);
        minimizeButton.onClick.AddListener(OnMinimizeBtnClick);
        maximizeButton.onClick.AddListener(OnMaximizeBtnClick);
        closeButton.onClick.AddListener(OnCloseBtnClick);
    }

    /// <summary>
    /// Updates the toggle's sprite and state without calling MediaController.
    /// </summary>
    public void SetBgmToggleValueWithoutNotify(bool isOn)
    {
        bgmToggle.SetValueWithoutNotify(isOn);
    }
    
    public void SetVideoToggleValueWithoutNotify(bool isOn)
    {
        videoToggle.SetValueWithoutNotify(isOn);
    }

    private void OnCloseBtnClick()
    {
        // A missing manager or missing preferences fall through to quitting.
        if (LauncherManager.Instance != null &&
            LauncherManager.Instance.CurrentPreferences != null &&
            LauncherManager.Instance.CurrentPreferences.exitButtonBehaviour == ExitButtonBehaviour.MinimizeLauncher)
        {
            BorderlessWindow.MinimizeWindow();
            return;
        }
        
        EventSystem.current.SetSelectedGameObject(null);
        Application.Quit();
    }

    private void OnMinimizeBtnClick()
    {
        EventSystem.current.SetSelectedGameObject(null);
        BorderlessWindow.MinimizeWindow();
    }

    private void OnMaximizeBtnClick()
    {
        // The visible icon matches the action a click will take: maximize while restored, restore
        // while maximized.
        if (_isMaximized)
        {
            iconMaximize.SetActive(true);
            iconRestore.SetActive(false);
            _isMaximized = false;
            BorderlessWindow.RestoreWindow();
        }
        else
        {
            iconMaximize.SetActive(false);
            iconRestore.SetActive(true);
            _isMaximized = true;
            EventSystem.current.SetSelectedGameObject(null);
            BorderlessWindow.MaximizeWindow();
        }
    }

    private void OnSettingBtnClick()
    {
        if (SettingController.Instance.IsVisible)
        {
            SettingController.Instance.Hide();
        }
        else
        {
            SettingController.Instance.Show();
        }
    }
    
    public void HideVideoToggle()
    {
        videoToggle.gameObject.SetActive(false);
    }
    
    public void ShowVideoToggle()
    {
        videoToggle.gameObject.SetActive(true);
    }
    
    public void HideBgmToggle()
    {
        bgmToggle.gameObject.SetActive(false);
    }
    
    public void ShowBgmToggle()
    {
        bgmToggle.gameObject.SetActive(true);
    }
}
