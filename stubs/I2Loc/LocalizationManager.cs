// Stand-in for I2 Localization's LocalizationManager: the game's terms from Resources/I2Languages.csv (Key,<language>...).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        // The chosen language is kept in PlayerPrefs, as I2 does, so a fresh install starts from the system language.
        const string LanguagePref = "I2 Language";

        static readonly Dictionary<string, string> codes = new Dictionary<string, string> {
            { "English", "en" }, { "French", "fr" }, { "Spanish", "es" }, { "Portuguese", "pt" },
            { "Swedish", "sv" }, { "German", "de" }, { "Japanese", "ja" }
        };

        static List<string> languages;
        static Dictionary<string, string[]> terms;

        public static string CurrentLanguage
        {
            get
            {
                Load();
                string saved = PlayerPrefs.GetString(LanguagePref, string.Empty);
                if (languages.Contains(saved)) return saved;
                string system = Application.systemLanguage.ToString();
                if (languages.Contains(system)) return system;
                return languages.Contains("English") || languages.Count == 0 ? "English" : languages[0];
            }
            set
            {
                string name = Match(value);
                if (name == null) return;
                // Only the preference is stored and logged. In I2, setting the language also
                // refreshes every localized component already loaded. Here nothing on screen
                // changes.
                PlayerPrefs.SetString(LanguagePref, name);
                Debug.Log("I2 Localization: language " + name);
            }
        }

        public static string CurrentLanguageCode
        {
            get
            {
                string name = CurrentLanguage;
                string code;
                if (codes.TryGetValue(name, out code)) return code;
                return name.Length >= 2 ? name.Substring(0, 2).ToLowerInvariant() : name.ToLowerInvariant();
            }
        }

        /// <summary>True when the terms file has a column for that language ("French (Canada)" matches "French").</summary>
        public static bool HasLanguage(string language)
        {
            return Match(language) != null;
        }

        /// <summary>The term's text in the current language, the English text if that cell is empty, else the term itself.</summary>
        public static string GetTermTranslation(string term)
        {
            Load();
            string[] row;
            if (term == null || !terms.TryGetValue(term, out row)) return term;
            int column = languages.IndexOf(CurrentLanguage);
            if (column >= 0 && column < row.Length && row[column].Length > 0) return row[column];
            return row.Length > 0 && row[0].Length > 0 ? row[0] : term;
        }

        static string Match(string language)
        {
            if (string.IsNullOrEmpty(language)) return null;
            Load();
            if (languages.Contains(language)) return language;
            int region = language.IndexOf(" (");
            if (region > 0 && languages.Contains(language.Substring(0, region))) return language.Substring(0, region);
            return null;
        }

        static void Load()
        {
            if (terms != null) return;
            languages = new List<string>();
            terms = new Dictionary<string, string[]>();
            TextAsset asset = Resources.Load<TextAsset>("I2Languages");
            if (asset == null)
            {
                Debug.LogWarning("I2 Localization: Resources/I2Languages not found; terms read as themselves");
                return;
            }
            List<List<string>> rows = ParseCsv(asset.text);
            if (rows.Count == 0) return;
            for (int i = 1; i < rows[0].Count; i++) languages.Add(rows[0][i].Trim());
            for (int r = 1; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                if (row.Count == 0 || row[0].Length == 0) continue;
                string[] texts = new string[languages.Count];
                for (int i = 0; i < texts.Length; i++) texts[i] = i + 1 < row.Count ? row[i + 1] : string.Empty;
                terms[row[0]] = texts;
            }
        }

        // RFC 4180: fields separated by commas, quoted fields may hold commas, newlines and doubled quotes.
        static List<List<string>> ParseCsv(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false, any = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                }
                else if (c == '"') { quoted = true; any = true; }
                else if (c == ',') { row.Add(field.ToString()); field.Length = 0; any = true; }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    if (any || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
                    row = new List<string>();
                    field.Length = 0;
                    any = false;
                }
                else if (c != '\uFEFF') { field.Append(c); any = true; }
            }
            if (any || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
            return rows;
        }
    }
}
