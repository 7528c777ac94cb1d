/*
 * Shows a panel of language toggles cloned from a template and keeps a list of the languages whose
 * toggles are on. The confirm button hands that list to the callback given to Show and then hides
 * the panel. Each Show rebuilds the toggles and resets the selection to the default entry. Hide
 * drops the callback, so a later confirm without a new Show does nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelector : MonoBehaviour
{
    public static LanguageSelector Instance;
    public Toggle toggleTemplate;
    public GameObject bg;
    public GameObject panel;
    public GameObject togglePanel;
    
    private Action<List<string>> _onLanguageSelected;
    private List<string> _selectedLanguages = new List<string>();

    private void Awake()
    {
        // Each Awake overwrites Instance, so the last selector to awaken wins.
        Instance = this;
    }

    public void Show(List<string> i2LanguageStrings, Action<List<string>> confirmAction, int defaultIndex = 0)
    {
        // 清空之前的选项
        foreach (Transform child in togglePanel.transform)
        {
            if (child != toggleTemplate.transform)
            {
                Destroy(child.gameObject);
            }
        }

        _selectedLanguages.Clear();
        // defaultIndex must index into i2LanguageStrings, or this throws.
        _selectedLanguages.Add(i2LanguageStrings[defaultIndex]);

        for (int j = 0; j < i2LanguageStrings.Count; j++)
        {
            Toggle toggle = Instantiate(toggleTemplate,togglePanel.transform);
            toggle.GetComponentInChildren<Text>(true).text = LauncherUtilities.GetI2LanguageStringLocalizedName(i2LanguageStrings[j]);
            toggle.gameObject.SetActive(true);
            // isOn is set before the listener is added, so this does not add the default entry a
            // second time; it was already added to the list above.
            toggle.isOn = j == defaultIndex;
            int idx = j;
            toggle.onValueChanged.AddListener(value =>
            {
                if (value)
                {
                    _selectedLanguages.Add(i2LanguageStrings[idx]);
                }
                else
                {
                    _selectedLanguages.Remove(i2LanguageStrings[idx]);
                }
            });
        }

        toggleTemplate.gameObject.SetActive(false);
        _onLanguageSelected = confirmAction;
        Show();
    }

    private void Show()
    {
        bg.SetActive(true);
        panel.SetActive(true);
        togglePanel.SetActive(true);
    }

    public void Hide()
    {
        bg.SetActive(false);
        panel.SetActive(false);
        togglePanel.SetActive(false);

        _onLanguageSelected = null;
    }

    public void OnConfirmButtonClicked()
    {
        // The callback gets the live list, which the next Show clears.
        _onLanguageSelected?.Invoke(_selectedLanguages);
        Debug.Log("Selected languages: " + string.Join(", ", _selectedLanguages));
        Hide();
    }
}
