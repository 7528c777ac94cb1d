// Stand-in for the Standalone File Browser plug-in (SFB): the folder dialog is the host's, so the
// answer is typed into an InputField named "FolderDialog" (a path, or an empty line to cancel).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        public static void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb)
        {
            var dialog = new GameObject("FolderDialog");
            var label = new GameObject("Title");
            label.transform.SetParent(dialog.transform);
            label.AddComponent<Text>().text = title + " (" + directory + ")";
            dialog.AddComponent<InputField>().onEndEdit.AddListener(line =>
            {
                UnityEngine.Object.Destroy(dialog);
                string path = line.Trim();
                cb(path.Length == 0 ? new string[0] : new[] { path });
            });
            Debug.Log("FolderDialog: " + title + " (" + directory + ")");
        }
    }
}
