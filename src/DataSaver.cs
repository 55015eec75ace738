using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace sdf
{
    /// <summary>
    /// Key-value store of saved strings, kept in a file under the persistent data path.
    /// </summary>
    public static class DataSaver
    {
        private const string FILE_NAME = "SavedData.json";

        private static Dictionary<string, string> _data;

        private static string FilePath => Path.Combine(Application.persistentDataPath, FILE_NAME);

        private static Dictionary<string, string> Data
        {
            get
            {
                if (_data == null)
                    CheckLoadSavedData();
                return _data;
            }
        }

        /// <summary>
        /// Reads the saved file again; a missing file gives an empty store.
        /// </summary>
        public static void CheckLoadSavedData()
        {
            _data = File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }

        public static void SaveData(string key, string value)
        {
            Data[key] = value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(_data));
        }

        public static bool HasSavedKey(string key) => Data.ContainsKey(key);

        public static string GetSavedDataByKey(string key) => Data.TryGetValue(key, out var value) ? value : string.Empty;
    }
}
