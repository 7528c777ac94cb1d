/*
 * Shows only the social buttons whose types are listed, ordered as listed, and decides which of
 * them may show QR codes.
 */
using System.Collections.Generic;
using UnityEngine;

public class SocialButtonController : MonoBehaviour
{
    public List<SocialButtonType> visibleTypes;

    public SocialButton[] socialButtons;

    private List<SocialButton> _buttons;
    public bool disableQrCode = false;

    private void Awake()
    {
        SetupButtons();
    }

    private void SetupButtons()
    {
        // just set active children with correct order here
        _buttons = new List<SocialButton>();
        // For each listed type the first button of that type is moved to the end, so the final
        // sibling order follows visibleTypes; e.g. [B, A] leaves A after B. Types with no button
        // are skipped.
        for(int i = 0; i < visibleTypes.Count; i++)
        {
            for(int j = 0; j < socialButtons.Length; j++)
            {
                if(socialButtons[j].type == visibleTypes[i])
                {
                    _buttons.Add(socialButtons[j]);
                    socialButtons[j].transform.SetAsLastSibling();
                    break;
                }
            }
        }
        
        for(int i = 0; i < socialButtons.Length; i++)
        {
            // Buttons of unlisted types are deactivated.
            socialButtons[i].gameObject.SetActive(_buttons.Contains(socialButtons[i]));
        }
        
        for(int i = 0; i < socialButtons.Length; i++)
        {
            // disableQrCode overrides each button's own useQRCode.
            if (disableQrCode)
            {
                socialButtons[i].CanShowQrCode = false;
            }
            else
            {
                socialButtons[i].CanShowQrCode = socialButtons[i].useQRCode;
            }
        }
    }
}
