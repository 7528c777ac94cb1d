/*
 * Starts the pre-launcher form and holds the one piece of localisation the form uses: the status
 * text shown while an update runs. The form passes its -lang value to
 * TextLocalization.CurrentLanguage. That setter maps an English language name to a Languages
 * value, and TextUpdating reads the value back to choose the text. The choice is kept in a static
 * field, so it holds for the whole process.
 */
using System.Windows.Forms;


using Application = System.Windows.Forms.Application;
using MessageBox = System.Windows.Forms.MessageBox;

namespace PreLauncher
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on its UI thread. Run returns when the
        /// form closes or Application.Exit is called.
        /// </summary>
        [System.STAThread]
        static void Main()
        {
            Application.Run(new PreLauncher());
        }
    }

    public static class TextLocalization
    {
        /// <summary>
        /// new Languages() is the enum's zero value, English, so the text is English until a
        /// language is set.
        /// </summary>
        static Languages _currentLanguage = new Languages();

        /// <summary>
        /// Write-only. Names must match exactly, case included, so a value such as "english" or
        /// "Chinese" becomes Unknown.
        /// </summary>
        public static string CurrentLanguage
        {
            set 
            {
                switch (value) 
                {
                    case "English":
                        _currentLanguage = Languages.English;
                        break;
                    case "Chinese (Simplified)":
                        _currentLanguage = Languages.SimplifiedChinese;
                        break;
                    case "Chinese (Traditional)":
                        _currentLanguage = Languages.TraditionalChinese;
                        break;
                    case "Japanese":
                        _currentLanguage = Languages.Japanese;
                        break;
                    case "Korean":
                        _currentLanguage = Languages.Korean;
                        break;
                    case "Vietnamese":
                        _currentLanguage = Languages.Vietnamese;
                        break;
                    case "Thai":
                        _currentLanguage = Languages.Thai;
                        break;
                    case "French":
                        _currentLanguage = Languages.French;
                        break;
                    case "German":
                        _currentLanguage = Languages.German;
                        break;
                    case "Spanish":
                        _currentLanguage = Languages.Spanish;
                        break;
                    case "Italian":
                        _currentLanguage = Languages.Italian;
                        break;
                    case "Russian":
                        _currentLanguage = Languages.Russian;
                        break;
                    case "Portuguese":
                        _currentLanguage = Languages.Portuguese;
                        break;
                    case "Hindi":
                        _currentLanguage = Languages.Hindi;
                        break;
                    case "Arabic":
                        _currentLanguage = Languages.Arabic;
                        break;
                    case "Indonesian":
                        _currentLanguage = Languages.Indonesian;
                        break;
                    default:
                        _currentLanguage = Languages.Unknown;
                        break;
                }
            }
        }

        /// <summary>
        /// Unknown, and any value outside the list, falls back to the English text. Simplified
        /// Chinese, Traditional Chinese and Japanese return the same string.
        /// </summary>
        public static string TextUpdating
        {
            get
            {
                switch (_currentLanguage) 
                {
                    case Languages.English:
                        return "Updating...";
                    case Languages.SimplifiedChinese:
                        return "更新中...";
                    case Languages.TraditionalChinese:
                        return "更新中...";
                    case Languages.Japanese:
                        return "更新中...";
                    case Languages.Korean:
                        return "업데이트 중...";
                    case Languages.Vietnamese:
                        return "Đang cập nhật...";
                    case Languages.Thai:
                        return "กำลังอัปเดต...";
                    case Languages.French:
                        return "Mise à jour en cours...";
                    case Languages.German:
                        return "Aktualisierung läuft...";
                    case Languages.Spanish:
                        return "Actualizando...";
                    case Languages.Italian:
                        return "Aggiornamento in corso...";
                    case Languages.Russian:
                        return "Обновление...";
                    case Languages.Portuguese:
                        return "Atualizando...";
                    case Languages.Hindi:
                        return "अपडेट हो रहा है...";
                    case Languages.Arabic:
                        return "يتم التحديث...";
                    case Languages.Indonesian:
                        return "Memperbarui...";
                    case Languages.Unknown:
                        return "Updating...";
                    default:
                        return "Updating...";
                }
            }
        }
    }

    /// <summary>
    /// The listed languages number from 0 in order, English first, while Unknown is set to 999
    /// rather than the next number.
    /// </summary>
    public enum Languages
    {
        English,
        SimplifiedChinese,
        TraditionalChinese,
        Japanese,
        Korean,
        Vietnamese,
        Thai,
        French,
        German,
        Spanish,
        Italian,
        Russian,
        Portuguese,
        Hindi,
        Arabic,
        Indonesian,
        Unknown = 999
    }
}
