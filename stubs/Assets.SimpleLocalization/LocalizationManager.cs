// Stand-in for SimpleLocalization (Assets.SimpleLocalization.Scripts): LocalizationManager reads the CSV tables under Resources/Localization.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Assets.SimpleLocalization
{
    internal static class SimpleLocalizationNamespace
    {
    }
}

namespace Assets.SimpleLocalization.Scripts
{
    public static class LocalizationManager
    {
        public static event Action OnLocalizationChanged;

        public static Dictionary<string, Dictionary<string, string>> Dictionary = new Dictionary<string, Dictionary<string, string>>();

        private const string TablesPath = "Localization";
        private static string language = "EN";
        private static string defaultLanguage;

        public static string Language
        {
            get { return language; }
            set
            {
                language = value;
                if (OnLocalizationChanged != null) OnLocalizationChanged();
            }
        }

        public static void Read()
        {
            if (Dictionary.Count > 0) return;

            TextAsset[] tables = Resources.LoadAll<TextAsset>(TablesPath);
            foreach (TextAsset table in tables)
            {
                List<List<string>> rows = ParseCsv(table.text);
                if (rows.Count == 0) continue;
                List<string> header = rows[0];
                for (int col = 1; col < header.Count; col++)
                {
                    string lang = header[col].Trim();
                    if (lang.Length == 0) continue;
                    if (defaultLanguage == null) defaultLanguage = lang;
                    if (!Dictionary.ContainsKey(lang)) Dictionary[lang] = new Dictionary<string, string>();
                }
                for (int r = 1; r < rows.Count; r++)
                {
                    List<string> row = rows[r];
                    if (row.Count == 0 || row[0].Trim().Length == 0) continue;
                    string key = row[0].Trim();
                    for (int col = 1; col < header.Count && col < row.Count; col++)
                    {
                        string lang = header[col].Trim();
                        if (lang.Length == 0) continue;
                        Dictionary[lang][key] = row[col];
                    }
                }
            }
        }

        public static string Localize(string localizationKey)
        {
            if (Dictionary.Count == 0) Read();
            if (localizationKey == null) return null;
            string value = Lookup(localizationKey);
            if (value == null)
            {
                Debug.LogWarning("Translation not found: " + localizationKey + " (" + language + ")");
                return localizationKey;
            }
            return value;
        }

        public static string Localize(string localizationKey, params object[] args)
        {
            string pattern = Localize(localizationKey);
            if (pattern == null || args == null || args.Length == 0) return pattern;
            return string.Format(pattern, args);
        }

        private static string Lookup(string key)
        {
            Dictionary<string, string> table;
            string value;
            if (language != null && Dictionary.TryGetValue(language, out table) && table.TryGetValue(key, out value) && value.Length > 0)
                return value;
            if (defaultLanguage != null && Dictionary.TryGetValue(defaultLanguage, out table) && table.TryGetValue(key, out value))
                return value;
            return null;
        }

        private static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            bool any = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                        else quoted = false;
                    }
                    else field.Append(c);
                    continue;
                }
                if (c == '"') { quoted = true; any = true; }
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); any = true; }
                else if (c == '\r') { }
                else if (c == '\n')
                {
                    if (any || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
                    row = new List<string>();
                    field.Clear();
                    any = false;
                }
                else { field.Append(c); any = true; }
            }
            if (any || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
            return rows;
        }
    }
}
