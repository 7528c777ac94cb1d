/*
 * Draws a QR code for the link onto an image and opens the same link when the button is clicked.
 * After a delay, it sets the Animator's "Display" bool to show the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrossPlayPanel : MonoBehaviour
{
    public Image qrCodeImage;
    public GameObject qrCodeGroup, titleGroup, descriptionGroup;
    Animator animator;
    public string qrCodeUrl = "https://www.google.com";
    public Button qrButton;
    public bool autoShow = true;
    public float autoShowDelay = 2;

    void Awake()
    {
        animator = GetComponent<Animator>();
        // The hash is cached in Awake so Show and Hide, which may run from Start's delayed Invoke,
        // already have it.
        _displayId = Animator.StringToHash("Display");
        qrButton.onClick.AddListener(() =>
        {
            Application.OpenURL(qrCodeUrl);
        });
    }

    void Start()
    {
        LauncherUtilities.RenderQRCodeOnImage(qrCodeUrl, qrCodeImage);
        if (autoShow)
        {
            // Invoke finds Show by name, so renaming that method silently stops the automatic
            // show.
            Invoke("Show", autoShowDelay);
        }
    }

    void Show()
    {
        animator.SetBool(_displayId, true);
    }

    void Hide()
    {
        animator.SetBool(_displayId, false);
    }

    int _displayId;
}
