// Stand-in for the I2 Localization asset (I2.Loc): the language source read from the CSV text asset
// "I2Languages" (header "Key,<language>,..."; one term a line), the current language and lookups.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public class LanguageSourceData
    {
        internal readonly List<string> Languages = new List<string>();
        internal readonly Dictionary<string, List<string>> Terms = new Dictionary<string, List<string>>();
        internal readonly List<string> TermOrder = new List<string>();

        internal static LanguageSourceData FromCsv(string csv)
        {
            var data = new LanguageSourceData();
            foreach (string line in csv.Replace("\r", "").Split('\n'))
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                List<string> cells = SplitLine(line);
                string key = cells[0];
                cells.RemoveAt(0);
                if (data.Languages.Count == 0)
                {
                    data.Languages.AddRange(cells);
                }
                else if (!data.Terms.ContainsKey(key))
                {
                    data.Terms[key] = cells;
                    data.TermOrder.Add(key);
                }
            }
            return data;
        }

        // Cells are separated by commas; a cell in double quotes may hold commas and "" for a quote.
        static List<string> SplitLine(string line)
        {
            var cells = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        cell.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        cell.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    cells.Add(cell.ToString());
                    cell.Clear();
                }
                else
                {
                    cell.Append(c);
                }
            }
            cells.Add(cell.ToString());
            return cells;
        }
    }

    public static class LocalizationManager
    {
        const string FallbackLanguage = "English";
        static readonly object Lock = new object();
        static LanguageSourceData _source;
        static string _currentLanguage;
        static readonly List<Localize> LiveLocalizes = new List<Localize>();

        static LanguageSourceData Source
        {
            get
            {
                lock (Lock)
                {
                    if (_source == null)
                    {
                        TextAsset asset = Resources.Load<TextAsset>("I2Languages");
                        if (asset == null)
                        {
                            // Not kept, so a later look-up finds the data once it is there.
                            Debug.LogError("I2Languages not found in Resources: no localized texts.");
                            return LanguageSourceData.FromCsv("");
                        }
                        _source = LanguageSourceData.FromCsv(asset.text);
                    }
                    return _source;
                }
            }
        }

        /// <summary>
        /// Starts at the first language and is not saved between runs, unlike I2, which picks a
        /// saved or system language at startup and stores the choice in PlayerPrefs.
        /// </summary>
        public static string CurrentLanguage
        {
            // Until one is set, the first language of the data.
            get => _currentLanguage ??= Source.Languages.Count > 0 ? Source.Languages[0] : FallbackLanguage;
            set
            {
                if (!Source.Languages.Contains(value))
                {
                    Debug.LogWarning("Language not in the localization data: " + value);
                    return;
                }
                _currentLanguage = value;
                LiveLocalizes.RemoveAll(l => l == null);
                foreach (Localize l in LiveLocalizes.ToArray())
                {
                    l.OnLocalize();
                }
            }
        }

        public static List<string> GetAllLanguages()
        {
            return new List<string>(Source.Languages);
        }

        public static List<string> GetTermsList()
        {
            return new List<string>(Source.TermOrder);
        }

        // The launcher's one call form: no parameters, local parameter root or language override are passed.
        public static string GetTranslation(string Term, bool FixForRTL, int maxLineLengthForRTL, bool ignoreRTLnumbers,
            bool applyParameters, GameObject localParametersRoot, string overrideLanguage, bool allowLocalizedParameters)
        {
            // FixForRTL, applyParameters, overrideLanguage and the other flags are ignored here,
            // so right-to-left text comes back unfixed, unlike in I2.
            LanguageSourceData source = Source;
            if (Term == null || !source.Terms.TryGetValue(Term, out List<string> texts))
            {
                return null;
            }
            string text = Lookup(source, texts, CurrentLanguage);
            return string.IsNullOrEmpty(text) ? Lookup(source, texts, FallbackLanguage) : text;
        }

        static string Lookup(LanguageSourceData source, List<string> texts, string language)
        {
            int i = source.Languages.IndexOf(language);
            return i >= 0 && i < texts.Count ? texts[i] : null;
        }

        internal static void Register(Localize localize)
        {
            if (!LiveLocalizes.Contains(localize))
            {
                LiveLocalizes.Add(localize);
            }
        }
    }
}
