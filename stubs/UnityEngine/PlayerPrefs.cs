// Stand-in for Unity's UnityEngine.PlayerPrefs: typed key/value settings kept as JSON in
// PlayerPrefs.json under Application.persistentDataPath, read on first use and written on every
// change and on Save.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.json";

        class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store _store;
        static string _path;

        // The store of the current save folder, read again when the folder changes.
        static Store Current
        {
            get
            {
                // The file follows Application.persistentDataPath, so changing that folder
                // switches to another set of keys; Unity keeps prefs in a per-platform store, such
                // as the registry on Windows, apart from that folder.
                string path = Path.Combine(Application.persistentDataPath, FileName);
                if (_store == null || _path != path)
                {
                    _path = path;
                    _store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) : null;
                    if (_store == null) _store = new Store();
                }
                return _store;
            }
        }

        static void Remove(Store s, string key)
        {
            s.ints.Remove(key);
            s.floats.Remove(key);
            s.strings.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            Store s = Current;
            Remove(s, key);
            s.ints[key] = value;
            Save();
        }

        public static void SetFloat(string key, float value)
        {
            Store s = Current;
            Remove(s, key);
            s.floats[key] = value;
            Save();
        }

        public static void SetString(string key, string value)
        {
            Store s = Current;
            Remove(s, key);
            s.strings[key] = value ?? "";
            Save();
        }

        // A key of another type answers the default, as in Unity.
        public static int GetInt(string key, int defaultValue = 0)
        {
            int value;
            return Current.ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            float value;
            return Current.floats.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string value;
            return Current.strings.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static bool HasKey(string key)
        {
            Store s = Current;
            return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Remove(Current, key);
            Save();
        }

        public static void DeleteAll()
        {
            Store s = Current;
            s.ints.Clear();
            s.floats.Clear();
            s.strings.Clear();
            Save();
        }

        public static void Save()
        {
            Store s = Current;
            File.WriteAllText(_path, JsonConvert.SerializeObject(s, Formatting.Indented));
        }
    }
}
