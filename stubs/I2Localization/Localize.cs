// Stand-in for the I2 Localization asset's Localize component (I2.Loc): writes its term's
// translation into the Text or TextMeshProUGUI of its GameObject, again after a language change.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        [SerializeField] string mTerm;

        void OnEnable()
        {
            LocalizationManager.Register(this);
            OnLocalize();
        }

        public void SetTerm(string primary)
        {
            mTerm = primary;
            LocalizationManager.Register(this);
            OnLocalize();
        }

        internal void OnLocalize()
        {
            if (string.IsNullOrEmpty(mTerm))
            {
                return;
            }
            string text = LocalizationManager.GetTranslation(mTerm, true, 0, true, false, null, null, true);
            if (text == null)
            {
                return;
            }
            Text uiText = GetComponent<Text>();
            if (uiText != null)
            {
                uiText.text = text;
            }
            TextMeshProUGUI tmpText = GetComponent<TextMeshProUGUI>();
            if (tmpText != null)
            {
                tmpText.text = text;
            }
        }
    }
}
