// Stand-in for UnityEngine.PlayerPrefs: key/value settings kept in a JSON file under persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> s_Values;
        private static string s_File;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                var f = FilePath;
                if (s_Values != null && s_File == f) return s_Values;
                s_File = f;
                s_Values = new Dictionary<string, JsonElement>();
                try { if (File.Exists(f)) s_Values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(f)) ?? s_Values; }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + f + ": " + e.Message); }
                return s_Values;
            }
        }

        internal static void ResetCache() { s_Values = null; s_File = null; }

        /// <summary>
        /// Every SetInt and SetFloat here rewrites the whole file at once through Save; Unity keeps
        /// changes in memory until Save is called or the application quits.
        /// </summary>
        private static void Set(string key, object value) { Values[key] = JsonSerializer.SerializeToElement(value); Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        public static void Save()
        {
            try { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not write: " + e.Message); }
        }
    }
}
