/*
 * Clones one localized toggle per term key under this object and ties them to a single
 * ToggleGroup; when not a preview, turning a toggle on reports its index through the callback.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class SettingToggleGroup : MonoBehaviour
{
    public GameObject itemPrefab;
    public Text label;

    private ToggleGroup _toggleGroup;

    public void Initialize(List<string> itemKeys, int selectedIndex, Action<int> onValueChanged, bool isPreview)
    {
        _toggleGroup = GetComponent<ToggleGroup>();
        if (_toggleGroup == null)
        {
            _toggleGroup = gameObject.AddComponent<ToggleGroup>();
        }

        for (int i = 0; i < itemKeys.Count; i++)
        {
            GameObject o = Instantiate(itemPrefab, transform);
            o.SetActive(true);

            Toggle toggle = o.GetComponent<Toggle>();
            // Set without notify so the starting selection fires nothing; an index outside
            // 0..Count-1 leaves every toggle off.
            toggle.SetIsOnWithoutNotify(i == selectedIndex);
            toggle.group = _toggleGroup;

            o.GetComponentInChildren<Localize>().SetTerm(itemKeys[i]);

            // Copied so each listener keeps its own index instead of the shared loop variable.
            int index = i;
            if (!isPreview)
            {
                toggle.onValueChanged.RemoveAllListeners();
                toggle.onValueChanged.AddListener(isOn =>
                {
                    if (isOn)
                    {
                        onValueChanged?.Invoke(index);
                    }
                });
            }
        }
    }
}
