/*
 * Shows and edits the game installation path in the settings: Initialize sets localized labels,
 * wires the change and reset buttons while playing, and shows the stored path or, outside play
 * mode, a placeholder.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using SFB;
using UnityEngine.Events;

public class PathControl : MonoBehaviour
{
	public Text label;
	public Text pathText;
	public Button buttonChange;
	public Button buttonReset;

	public void Initialize()
	{
		label.gameObject.GetComponent<Localize>().SetTerm("Settings/prefGameInstallationPath");
		buttonChange.gameObject.GetComponentInChildren<Localize>().SetTerm("Settings/operationChange");
		buttonReset.gameObject.GetComponentInChildren<Localize>().SetTerm("Settings/operationReset");

		if (Application.isPlaying)
		{
			// Clearing listeners first keeps repeated Initialize calls from stacking duplicate
			// handlers.
			buttonChange.onClick.RemoveAllListeners();

            buttonChange.onClick.AddListener(() => {
                // The folder dialog opens at the current path and allows only one folder to be
                // picked.
                StandaloneFileBrowser.OpenFolderPanelAsync("Select Folder", LauncherManager.Instance.CurrentPreferences.rootPath, false, (string[] paths) => {
                    // A cancelled dialog returns no paths and leaves the preference unchanged.
                    // Only the first selection is used; it is shown with its reset button.
                    if (paths.Length != 0)
                    {
                        LauncherManager.Instance.CurrentPreferences.rootPath = paths[0];
                        pathText.text = paths[0];
                        RefreshButtons();
                    }
                    else
                    {
                        Debug.Log("No path selected");
                    }
                });
            });

			buttonReset.onClick.RemoveAllListeners();
			buttonReset.onClick.AddListener(OnBtnResetPath);
		}

		pathText.text = Application.isPlaying ? LauncherManager.Instance.CurrentPreferences.rootPath : "/Fake/Path";

		RefreshButtons();
	}

	void RefreshButtons() {
		if (!Application.isPlaying) {
			return;
		}
		// The reset button is shown only while the displayed path differs from the default one.
		buttonReset.gameObject.SetActive(pathText.text != LauncherManager.Instance.DefaultRootPath);
	}

	/// <summary>
	/// Writes the default path to both the label and the stored preference.
	/// </summary>
	public void OnBtnResetPath() {
		pathText.text = LauncherManager.Instance.DefaultRootPath;
		LauncherManager.Instance.CurrentPreferences.rootPath = LauncherManager.Instance.DefaultRootPath;
	}
}
