// Stand-in for I2 Localization's I2.Loc.LocalizationManager; terms are read from data/Localization.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        class Language
        {
            public string Name;
            public string Code;
            public Dictionary<string, string> Terms;
        }

        static List<Language> _languages;
        static Language _current;

        static readonly string[] RtlCodes = { "ar", "he", "fa", "ur", "ps", "yi", "dv", "ku", "sd", "ug" };

        static List<Language> Languages
        {
            get
            {
                if (_languages == null) Load();
                return _languages;
            }
        }

        static Language Current
        {
            get
            {
                if (_current == null) _current = Languages.FirstOrDefault();
                return _current;
            }
        }

        /// <summary>Reads Localization.json: { "English": { "Code": "en", "Terms": { "Term": "Text" } } }.</summary>
        static void Load()
        {
            _languages = new List<Language>();
            string path = Path.Combine(EngineHost.DataPath ?? "", "Localization.json");
            if (!File.Exists(path))
            {
                Debug.LogWarning("Localization file not found: " + path);
                return;
            }
            foreach (var lang in SimpleJSON.JSON.Parse(File.ReadAllText(path)))
            {
                var terms = new Dictionary<string, string>();
                foreach (var term in lang.Value["Terms"]) terms[term.Key] = term.Value.Value;
                _languages.Add(new Language { Name = lang.Key, Code = lang.Value["Code"].Value, Terms = terms });
            }
        }

        public static string CurrentLanguageCode => Current?.Code ?? string.Empty;
        public static bool IsRight2Left => IsRTL(CurrentLanguageCode);

        public static bool IsRTL(string code)
        {
            if (string.IsNullOrEmpty(code)) return false;
            string lang = code.Split('-')[0].ToLowerInvariant();
            return RtlCodes.Contains(lang);
        }

        public static List<string> GetAllLanguages() => Languages.Select(l => l.Name).ToList();

        public static string GetLanguageCode(string language) => Languages.FirstOrDefault(l => l.Name == language)?.Code ?? string.Empty;

        public static string GetLanguageFromCode(string code, bool exactMatch = true)
        {
            var lang = Languages.FirstOrDefault(l => string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase));
            if (lang == null && !exactMatch && !string.IsNullOrEmpty(code))
                lang = Languages.FirstOrDefault(l => l.Code.Split('-')[0] == code.Split('-')[0]);
            return lang?.Name;
        }

        /// <summary>The supported language matching the given name (or, unless exact, its base code), else empty.</summary>
        public static string GetSupportedLanguage(string language, bool ignoreSystemLanguage = false)
        {
            if (string.IsNullOrEmpty(language)) return string.Empty;
            var lang = Languages.FirstOrDefault(l => string.Equals(l.Name, language, StringComparison.OrdinalIgnoreCase))
                       ?? Languages.FirstOrDefault(l => language.StartsWith(l.Name + " (", StringComparison.OrdinalIgnoreCase));
            return lang?.Name ?? string.Empty;
        }

        /// <summary>The operating system's UI language, by name (as English name when the data doesn't list it).</summary>
        public static string GetCurrentDeviceLanguage(bool force = false)
        {
            var culture = CultureInfo.CurrentUICulture;
            bool invariant = string.IsNullOrEmpty(culture.Name);
            return GetLanguageFromCode(invariant ? "en" : culture.Name, false) ?? (invariant ? "English" : culture.EnglishName);
        }

        /// <summary>
        /// Only the current language changes here: RemoveRegionCode and Force are ignored, and no
        /// localized component is refreshed, whereas I2's SetLanguageAndCode re-localizes the
        /// scene's localized objects when the language changes.
        /// </summary>
        public static void SetLanguageAndCode(string LanguageName, string LanguageCode, bool RemoveRegionCode = true, bool Force = false)
        {
            var lang = Languages.FirstOrDefault(l => l.Name == LanguageName) ?? Languages.FirstOrDefault(l => l.Code == LanguageCode);
            if (lang != null) _current = lang;
        }

        /// <summary>The term's text in the current language (else in the first language), null when no language has it.</summary>
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true)
        {
            if (string.IsNullOrEmpty(Term) || Current == null) return null;
            if (!Current.Terms.TryGetValue(Term, out string text) && !Languages[0].Terms.TryGetValue(Term, out text)) return null;
            return FixForRTL ? FixRTL_IfNeeded(text, maxLineLengthForRTL, ignoreRTLnumbers) : text;
        }

        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true)
            => GetTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers);

        /// <summary>Terms whose category (the part before the last '/') is the given one; all terms for null.</summary>
        public static List<string> GetTermsList(string Category = null)
        {
            var all = Languages.SelectMany(l => l.Terms.Keys).Distinct();
            if (Category == null) return all.ToList();
            return all.Where(t => (t.LastIndexOf('/') < 0 ? string.Empty : t.Substring(0, t.LastIndexOf('/'))) == Category).ToList();
        }

        /// <summary>Replaces {[Name]} with the value.</summary>
        public static void ApplyLocalizationParams(ref string translation, string paramName, string paramValue)
        {
            if (translation == null) return;
            translation = translation.Replace("{[" + paramName + "]}", paramValue);
        }

        public static void ApplyLocalizationParams(ref string translation, Dictionary<string, string> parameters)
        {
            if (parameters == null) return;
            foreach (var p in parameters) ApplyLocalizationParams(ref translation, p.Key, p.Value);
        }

        public static string FixRTL_IfNeeded(string text, int maxCharacters = 0, bool ignoreNumber = false)
            => IsRight2Left ? ApplyRTLfix(text, maxCharacters, ignoreNumber) : text;

        /// <summary>
        /// Puts right-to-left text into display order for a left-to-right renderer: each line is
        /// reversed, while runs of left-to-right characters (latin words, and numbers unless
        /// ignoreNumbers) keep their own order.
        /// </summary>
        public static string ApplyRTLfix(string line, int maxCharacters = 0, bool ignoreNumbers = false)
        {
            if (string.IsNullOrEmpty(line)) return line;
            var lines = line.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                var reversed = lines[i].ToCharArray();
                Array.Reverse(reversed);
                var sb = new StringBuilder();
                int k = 0;
                while (k < reversed.Length)
                {
                    if (IsLtr(reversed[k], ignoreNumbers))
                    {
                        int start = k;
                        while (k < reversed.Length && (IsLtr(reversed[k], ignoreNumbers) || (reversed[k] == ' ' && k + 1 < reversed.Length && IsLtr(reversed[k + 1], ignoreNumbers)))) k++;
                        var run = new string(reversed, start, k - start).ToCharArray();
                        Array.Reverse(run);
                        sb.Append(run);
                    }
                    else sb.Append(reversed[k++]);
                }
                lines[i] = sb.ToString();
            }
            return string.Join("\n", lines);
        }

        static bool IsLtr(char c, bool ignoreNumbers) => c < 0x0590 && (char.IsLetter(c) || (!ignoreNumbers && char.IsDigit(c)) || c == '<' || c == '>' || c == '=' || c == '/' || c == '.');
    }
}
