/*
 * For each label key, clones itemPrefab under this object, sets its localized term and wires its
 * click to the action at the same index. When tipKeys has an entry at that index, a tip button
 * cloned from tipBtnPrefab is added right after that item. A null action is skipped on click.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ButtonGroupControl : MonoBehaviour
{
    public GameObject itemPrefab;
    public GameObject tipBtnPrefab;

    public void Initialize(List<string> buttonLabelKeys, List<string> tipKeys, List<Action> actions)
    {
        for (var i = 0; i < buttonLabelKeys.Count; i++)
        {
            GameObject itemObj = Instantiate(itemPrefab, transform);
            itemObj.SetActive(true);

            var button = itemObj.GetComponent<Button>();
            itemObj.GetComponentInChildren<Localize>().SetTerm(buttonLabelKeys[i]);
            // Copying i gives each closure its own index instead of the loop variable's final
            // value.
            int index = i;
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => { actions[index]?.Invoke(); });

            if (tipKeys != null && tipKeys.Count > i)
            {
                GameObject tipBtn = Instantiate(tipBtnPrefab, transform);
                tipBtn.SetActive(true);
                tipBtn.GetComponent<QuestionMarkTip>().Init(tipKeys[i]);
            }
        }
    }
}
