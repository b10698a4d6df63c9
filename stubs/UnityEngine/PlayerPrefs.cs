// Stand-in for the Unity engine: PlayerPrefs, a real key/value store kept in memory and written to
// <EngineHost.DataPath>/playerprefs.json on Save() and on quit; loaded lazily from that file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class FileForm
        {
            public SortedDictionary<string, int> ints { get; set; } = new SortedDictionary<string, int>();
            public SortedDictionary<string, string> strings { get; set; } = new SortedDictionary<string, string>();
        }

        static Dictionary<string, object> store;
        static string loadedFrom;
        static readonly object gate = new object();

        static readonly JsonSerializerOptions json = new JsonSerializerOptions { WriteIndented = true };

        static string FilePath => Path.Combine(EngineHost.DataPath, "playerprefs.json");

        static Dictionary<string, object> Store
        {
            get
            {
                string path = FilePath;
                // The store is reloaded from the file whenever EngineHost.DataPath changes, and
                // values not yet saved are dropped; Unity keeps a single store for the whole
                // application.
                if (store != null && loadedFrom == path) return store;
                store = new Dictionary<string, object>();
                loadedFrom = path;
                try
                {
                    if (File.Exists(path))
                    {
                        FileForm f = JsonSerializer.Deserialize<FileForm>(File.ReadAllText(path), json) ?? new FileForm();
                        foreach (var p in f.ints ?? new SortedDictionary<string, int>()) store[p.Key] = p.Value;
                        foreach (var p in f.strings ?? new SortedDictionary<string, string>()) store[p.Key] = p.Value;
                    }
                }
                catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException)
                {
                    store.Clear();
                }
                return store;
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            lock (gate) return Store.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
        }
        static void Set(string key, object value) { lock (gate) Store[key] = value; }

        public static int GetInt(string key) => Get(key, 0);
        public static string GetString(string key) => Get(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static void Save()
        {
            lock (gate)
            {
                var f = new FileForm();
                foreach (var p in Store)
                {
                    if (p.Value is int i) f.ints[p.Key] = i;
                    else f.strings[p.Key] = (string)p.Value;
                }
                string path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                string tmp = path + ".tmp";
                File.WriteAllText(tmp, JsonSerializer.Serialize(f, json));
                File.Move(tmp, path, true);
            }
        }

        /// <summary>Forgets the in-memory copy; the next use reads the file again.</summary>
        internal static void Reset() { lock (gate) { store = null; loadedFrom = null; } }
    }
}
