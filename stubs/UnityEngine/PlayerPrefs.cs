// Stand-in for Unity's PlayerPrefs (UnityEngine); written for this project, not Unity's code.
// Kept as JSON in <persistentDataPath>/PlayerPrefs.json, read on first use and written on every
// change, so saved data survives a restart (Engine.Reset makes the next use read the file again).
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Each SetInt, SetString and DeleteAll rewrites the whole JSON file at once, through a
    /// temporary file that is then moved over the old one. Unity instead keeps changes in memory
    /// until Save or application quit.
    /// </summary>
    public static class PlayerPrefs
    {
        /// <summary>Each key holds one value of one type, as in Unity.</summary>
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static readonly object _lock = new object();
        static Store _store;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Store Data => _store ?? (_store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store());

        internal static void Unload()
        {
            lock (_lock)
            {
                _store = null;
            }
        }

        static T Get<T>(System.Func<Store, Dictionary<string, T>> table, string key, T defaultValue)
        {
            lock (_lock)
            {
                return table(Data).TryGetValue(key, out var v) ? v : defaultValue;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Get(s => s.ints, key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(s => s.strings, key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, s => s.ints[key] = value);
        public static void SetString(string key, string value) => Set(key, s => s.strings[key] = value ?? string.Empty);

        public static bool HasKey(string key)
        {
            lock (_lock)
            {
                return Data.ints.ContainsKey(key) || Data.strings.ContainsKey(key);
            }
        }

        public static void DeleteAll()
        {
            lock (_lock)
            {
                _store = new Store();
                Save();
            }
        }

        static void Set(string key, System.Action<Store> put)
        {
            lock (_lock)
            {
                Data.ints.Remove(key);
                Data.strings.Remove(key);
                put(Data);
                Save();
            }
        }

        public static void Save()
        {
            lock (_lock)
            {
                File.WriteAllText(FilePath + ".tmp", JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
                File.Move(FilePath + ".tmp", FilePath, true);
            }
        }
    }
}
