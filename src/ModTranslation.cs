/*
 * Loads one JSON file of English-to-translated string pairs from the mod's translations folder,
 * once per process. The file is chosen by the first two letters of the current culture id, falling
 * back to en.json. Get and the Loc helpers return the translation, or the English text itself when
 * no entry exists.
 */
using Mafi.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BattleShipFuelMod
{
    internal static class ModTranslation
    {
        private static readonly Dictionary<string, string> s_translations = new Dictionary<string, string>();
        private static bool s_initialized = false;

        public static void Initialize(string modRootPath)
        {
            if (s_initialized)
                return;
            
            // The flag is set before loading, so a failed load is never retried and later calls
            // with another path do nothing.
            s_initialized = true;

            try
            {
                string currentLanguage = LocalizationManager.CurrentLangInfo.CultureInfoId;
                // For example "zh-CN" becomes "zh", which selects translations/zh.json; ids
                // shorter than two characters use "en".
                string langCode = currentLanguage.Length >= 2 ? currentLanguage.Substring(0, 2) : "en";
                
                string translationsFolder = Path.Combine(modRootPath, "translations");
                string translationFile = Path.Combine(translationsFolder, langCode + ".json");
                
                if (!File.Exists(translationFile))
                {
                    translationFile = Path.Combine(translationsFolder, "en.json");
                }

                // If neither file exists, the table stays empty and every lookup returns its input
                // unchanged.
                if (File.Exists(translationFile))
                {
                    s_translations.Clear();
                    string json = File.ReadAllText(translationFile);
                    s_translations.AddRange(ParseJson(json));
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning("[BSFuelMod] Failed to load translations: " + ex.Message);
            }
        }

        public static string Get(string englishText)
        {
            if (s_translations.TryGetValue(englishText, out string translated))
                return translated;
            return englishText;
        }

        public static string GetFmt(string template, params object[] args)
        {
            string translatedTemplate = Get(template);
            try
            {
                return string.Format(translatedTemplate, args);
            }
            catch
            {
                // A translated template whose placeholders don't fit the arguments falls back to
                // the English template, which can still throw.
                return string.Format(template, args);
            }
        }

        public static LocStrFormatted Loc(string text)
        {
            return new LocStrFormatted(Get(text));
        }

        public static LocStrFormatted LocFmt(string template, params object[] args)
        {
            return new LocStrFormatted(GetFmt(template, args));
        }

        private static Dictionary<string, string> ParseJson(string json)
        {
            var result = new Dictionary<string, string>();
            // Matches every "key": "value" pair of two strings anywhere in the text, ignoring
            // nesting and non-string values; when a key repeats, the later value wins.
            var regex = new System.Text.RegularExpressions.Regex(@"""((?:[^""\\]|\\.)*)""\s*:\s*""((?:[^""\\]|\\.)*)""");
            foreach (System.Text.RegularExpressions.Match match in regex.Matches(json))
            {
                string key = Unescape(match.Groups[1].Value);
                string value = Unescape(match.Groups[2].Value);
                result[key] = value;
            }
            return result;
        }

        private static string Unescape(string s)
        {
            // Handles only quote, backslash, newline and tab escapes; others stay as written. An
            // escaped backslash is held as a NUL until the end, so it starts no other escape.
            return s.Replace("\\\\", "\0")
                    .Replace("\\\"", "\"")
                    .Replace("\\n", "\n")
                    .Replace("\\t", "\t")
                    .Replace("\0", "\\");
        }

        /// <summary>
        /// An extension method that overwrites existing keys instead of throwing on duplicates.
        /// </summary>
        private static void AddRange(this Dictionary<string, string> dict, Dictionary<string, string> other)
        {
            foreach (var kvp in other)
                dict[kvp.Key] = kvp.Value;
        }
    }
}
