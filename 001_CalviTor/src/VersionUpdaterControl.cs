/*
 * Drives the version-update panel: a localized title, an update button with localized text, a
 * progress bar with its text, and a localized hint. Each public setter shows or hides one widget
 * and sets its contents. The Localize components are cached in Awake, and the last applied term
 * keys are remembered so that repeated calls with the same key skip SetTerm. While playing,
 * OnEnable and OnDisable add and remove this panel with the launcher's preLauncher.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class VersionUpdaterControl : MonoBehaviour
{
    [Header("主控制实体")]
    public Text labelText;
    public Button updateButton;
    public Text updateButtonText;
    [Space]
    public GameObject progressbarGroup;
    public Image progressBar;
    public Text progressText;
    [Space]
    public Text hintText;

    private Localize _updateButtonTextLocalize;
    private Localize _hintTextLocalize;
    private string _currentButtonTextKey;
    private string _currentHintTextKey;

    #region Mono

    private void Awake()
    {
        // The setters call SetTerm on these cached components, so both Text objects are expected
        // to carry a Localize component.
        _updateButtonTextLocalize = updateButtonText.GetComponent<Localize>();
        _hintTextLocalize = hintText.GetComponent<Localize>();
    }

    #endregion

    #region Setters

    /// <summary>
    /// 设置版本控制器UI标题
    /// </summary>
    /// <param name="label">标题内容</param>
    public void SetControlLabel(string label)
    {
        // Whitespace-only labels count as empty and hide the title. Unlike the other text setters,
        // this one reapplies the term on every call.
        if (!string.IsNullOrWhiteSpace(label))
        {
            labelText.gameObject.SetActive(true);
            labelText.gameObject.GetComponent<Localize>().SetTerm(label);
        }
        else
        {
            labelText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 设置更新允许状态
    /// </summary>
    /// <param name="interactable">更新允许状态</param>
    public void SetUpdateButtonInteractable(bool interactable)
    {
        updateButton.interactable = interactable;
    }

    /// <summary>
    /// 设置更新按钮文本
    /// </summary>
    /// <param name="key">文本键，为null或空时不显示文本</param>
    public void SetUpdateButtonLabel(string key)
    {
        if (!string.IsNullOrWhiteSpace(key))
        {
            // SetTerm runs only when the key changes, so two calls with "A" set the term once. The
            // text is still made visible on each call.
            if (_currentButtonTextKey != key)
            {
                _currentButtonTextKey = key;
                _updateButtonTextLocalize.SetTerm(key);
            }

            updateButtonText.gameObject.SetActive(true);
        }
        else
        {
            updateButtonText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 设置进度条显隐
    /// </summary>
    /// <param name="visible">显隐</param>
    public void SetProgressbarVisible(bool visible)
    {
        progressbarGroup.SetActive(visible);
    }

    /// <summary>
    /// 设置进度条值(必须在0-1范围内)
    /// </summary>
    /// <param name="value">进度条数值</param>
    public void SetProgressbarValue(float value)
    {
        // The value is passed straight to the Image, whose fillAmount setter clamps it to 0-1.
        progressBar.fillAmount = value;
    }

    /// <summary>
    /// 设置版本进度汇报文本
    /// </summary>
    /// <param name="progress">进度值</param>
    public void SetProgressText(string progress)
    {
        progressText.text = progress;
    }

    /// <summary>
    /// 设置版本更新区提示文本
    /// </summary>
    /// <param name="key">提示文本,为null或空时不显示</param>
    public void SetHintText(string key)
    {
        // Hiding keeps the cached key, so a later call with the same key only reactivates the text
        // without calling SetTerm.
        if (string.IsNullOrWhiteSpace(key))
        {
            hintText.gameObject.SetActive(false);
            return;
        }

        if (_currentHintTextKey != key)
        {
            _currentHintTextKey = key;
            _hintTextLocalize.SetTerm(key);
        }

        hintText.gameObject.SetActive(true);
    }

    #endregion

    #region Mono

    private void OnEnable()
    {
        // Registration happens only in play mode. If the launcher or its preLauncher is still null
        // at enable time, the panel is skipped and this code does not retry.
        if (Application.isPlaying)
        {
            if (LauncherManager.Instance != null && LauncherManager.Instance.preLauncher != null)
                LauncherManager.Instance.preLauncher.RegisterVersionUpdaterControl(this);
        }
    }

    private void OnDisable()
    {
        // Mirrors OnEnable, so the preLauncher drops this panel when it is disabled or destroyed.
        if (Application.isPlaying)
        {
            if (LauncherManager.Instance != null && LauncherManager.Instance.preLauncher != null)
                LauncherManager.Instance.preLauncher.UnregisterVersionUpdaterControl(this);
        }
    }

    #endregion
}
