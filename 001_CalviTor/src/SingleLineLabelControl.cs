/*
 * Shows an optional localized label beside an optional value text, hiding each part when it has
 * nothing to show; both start hidden in Awake.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class SingleLineLabelControl : MonoBehaviour
{
    public Text labelText;
    public Text valueText;

    private void Awake()
    {
        labelText.gameObject.SetActive(false);
        valueText.gameObject.SetActive(false);
    }

    public void SetLabel(string key)
    {
        if (!string.IsNullOrWhiteSpace(key))
        {
            labelText.gameObject.SetActive(true);
            labelText.gameObject.GetComponent<Localize>().SetTerm(key);
        }
        else
        {
            labelText.gameObject.SetActive(false);
        }
    }

    public void SetValue(string value)
    {
        // Only null or empty hides the value; unlike SetLabel, a whitespace-only string is still
        // shown.
        if (!string.IsNullOrEmpty(value))
        {
            valueText.text = value;
            valueText.gameObject.SetActive(true);
        }
        else
        {
            valueText.gameObject.SetActive(false);
        }
    }
}
