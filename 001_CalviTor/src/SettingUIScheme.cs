/*
 * A ScriptableObject asset lists serializable setting descriptions, each naming a category, group,
 * control type, label, parameter and method keys and an optional custom prefab; the asset can
 * count how many distinct categories its entries use.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

[CreateAssetMenu(fileName = "SettingUIScheme", menuName = "PBEX/SettingUIScheme", order = 1)]
public class SettingUIScheme : ScriptableObject
{
    public List<SettingMeta> metaList;

    public int TotalCategoryCount
    {
        get
        {
            // Ordinal and case-sensitive: "Audio", "Audio", "audio" and a blank key count as 2,
            // since blank keys are skipped.
            HashSet<string> uniqueCategories = new HashSet<string>();
            foreach (SettingMeta meta in metaList)
            {
                if (!string.IsNullOrWhiteSpace(meta.categoryKey))
                {
                    uniqueCategories.Add(meta.categoryKey);
                }
            }
            return uniqueCategories.Count;
        }
    }
}

[Serializable]
public class SettingMeta
{
    public string friendlyName;
    public string categoryKey;
    public string groupKey;
    public bool enabled = true;
    public bool interactable = true;
    public ControlType controlType;

    public string[] labelKeys;

    public string[] paramKeys;

    public string[] methodNames;

    public GameObject customPrefab;

    private static List<string> GetLocalizationKeys()
    {
        return LocalizationManager.GetTermsList();
    }

    /// <summary>
    /// Lists the names of the public instance methods on SettingController, inherited ones included
    /// because DeclaredOnly is not set; an overloaded method appears once per overload.
    /// </summary>
    private static List<string> GetMethods()
    {
        // Get all public instance methods in SettingController
        var methods = typeof(SettingController).GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        var methodList = new List<string>();
        for (int i = 0; i < methods.Length; i++)
        {
            methodList.Add(methods[i].Name);
        }
        return methodList;
    }
}
