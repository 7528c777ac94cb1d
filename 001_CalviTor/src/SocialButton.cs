/*
 * A button that opens a per-language link: on hover it shows its label and, when allowed, renders
 * the link as a QR code and reveals it after a delay; leaving hides both and cancels a pending
 * reveal, and a click opens the link.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SocialButton : Button
{
    [Serializable]
    public class SocialButtonLocalizedUrl
    {
        public string language;
        public string url;
        public bool isDefault;
    }

    public SocialButtonType type;
    public GameObject label;
    public List<SocialButtonLocalizedUrl> urls;
    public bool useQRCode = false;
    public GameObject qrCodeObject;
    public Image qrCodeImage;

    /// <summary>
    /// Picks the URL for the launcher's current language, else the first entry marked default, else
    /// the first entry; e.g. entries en and fr (default) with language de give the fr URL. An entry
    /// whose language matches but whose URL is empty falls through to the default. A null or empty
    /// list gives an empty string.
    /// </summary>
    private string GetCurrentUrl
    {
        get
        {
            if (urls == null || urls.Count == 0)
            {
                return "";
            }

            string currentLanguage = LauncherManager.Instance.CurrentPreferences.launcherApplicationLanguage;
            string url = "";
            foreach (SocialButtonLocalizedUrl localizedUrl in urls)
            {
                if (localizedUrl.language == currentLanguage)
                {
                    url = localizedUrl.url;
                    break;
                }
            }

            if (string.IsNullOrEmpty(url))
            {
                // find default url
                foreach (SocialButtonLocalizedUrl localizedUrl in urls)
                {
                    if (localizedUrl.isDefault)
                    {
                        url = localizedUrl.url;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(url))
            {
                url = urls[0].url;
            }

            return url;
        }
    }

    public float qrCodeDisplayDelay = 0.5f;
    /// <summary>
    /// Set from outside; hovering renders no QR code unless this is true.
    /// </summary>
    public bool CanShowQrCode { get; set; }

    protected override void Awake()
    {
        base.Awake();

        if (label != null)
        {
            label.SetActive(false);
        }
        
        onClick.AddListener(OnClick);
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        
        if (label != null)
        {
            label.SetActive(true);
        }

        if (CanShowQrCode && !string.IsNullOrEmpty(GetCurrentUrl))
        {
            LauncherUtilities.RenderQRCodeOnImage(GetCurrentUrl, qrCodeImage);
            // Delayed reveal; HideQrCode cancels it if the pointer leaves first.
            Invoke(nameof(ShowQrCode), qrCodeDisplayDelay);
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        
        if (label != null)
        {
            label.SetActive(false);
        }
        
        HideQrCode();
    }

    private void ShowQrCode()
    {
        if (qrCodeObject != null)
        {
            qrCodeObject.SetActive(true);
        }
    }

    private void HideQrCode()
    {
        CancelInvoke(nameof(ShowQrCode));
        if (qrCodeObject != null)
        {
            qrCodeObject.SetActive(false);
        }
    }

    private void OnClick()
    {
        Debug.Log(type.ToString() + " button clicked");

        // With no URL a click only logs.
        if (string.IsNullOrEmpty(GetCurrentUrl))
        {
            return;
        }

        // Clears the QR code and any pending reveal before the link is opened.
        HideQrCode();
        Application.OpenURL(GetCurrentUrl);
    }
}
