// Stand-in for UnityEngine.PlayerPrefs: a key-value store kept in a JSON file (GAME_PREFS, else in the user's folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps prefs in a JSON file and writes the whole file on every Set, DeleteKey and DeleteAll,
    /// unlike Unity, which holds changes in memory until Save or a normal quit.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> _values = Load();

        internal static string FilePath => Environment.GetEnvironmentVariable("GAME_PREFS")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".solrovik", "prefs.json");

        public static bool HasKey(string key) => _values.ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0) => _values.TryGetValue(key, out var v) && v.TryGetInt32(out var i) ? i : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) => _values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;

        public static string GetString(string key, string defaultValue = "") => _values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;

        public static void SetInt(string key, int value) => Set(key, value);

        public static void SetFloat(string key, float value) => Set(key, value);

        public static void SetString(string key, string value) => Set(key, value);

        public static void DeleteKey(string key)
        {
            _values.Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            _values.Clear();
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(_values));
        }

        internal static void Reload() => _values = Load();

        private static void Set<T>(string key, T value)
        {
            _values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        private static Dictionary<string, JsonElement> Load()
            => File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
    }
}
