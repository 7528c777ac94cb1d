/*
 * Keeps a single instance reachable through Instance, destroying any later copy at once, and shows
 * or hides a control panel together with its background object.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModalUpdatePanel : MonoBehaviour
{
    public GameObject controlPanel;
    public GameObject bg;
    public static ModalUpdatePanel Instance;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }

    public void Show()
    {
        controlPanel.SetActive(true);
        bg.SetActive(true);
    }

    public void Hide()
    {
        controlPanel.SetActive(false);
        bg.SetActive(false);
    }
}
