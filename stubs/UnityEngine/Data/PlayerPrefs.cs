// Stand-in for UnityEngine.PlayerPrefs: kept in Application.persistentDataPath/PlayerPrefs.json
// ({"int":{...},"float":{...},"string":{...}}), read when first used, written on Save() (and on quit).
// A key holds one type, as in Unity: asking for another type gives the default. The engine's Reset
// forgets what is in memory, so the next use reads the file of the then current persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Nothing in this stub throws this; Unity throws it where stored prefs exceed a platform's
    /// size limit.
    /// </summary>
    public sealed class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Unity keeps prefs in a platform store, such as the registry on Windows or a plist on
        /// macOS; this stub uses this one JSON file on every platform.
        /// </summary>
        public const string FileName = "PlayerPrefs.json";

        /// <summary>
        /// With this lock, any thread may call these methods; Unity allows PlayerPrefs calls only
        /// on the main thread.
        /// </summary>
        static readonly object gate = new object();
        static Dictionary<string, object> values;
        static string loadedFrom;

        static PlayerPrefs()
        {
            PlayerLoop.OnReset += () => { lock (gate) { values = null; loadedFrom = null; } };
        }

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, FileName); } }

        static Dictionary<string, object> Values
        {
            get
            {
                var path = FilePath;
                if (values != null && loadedFrom == path) return values;
                values = Load(path);
                loadedFrom = path;
                return values;
            }
        }

        static Dictionary<string, object> Load(string path)
        {
            var result = new Dictionary<string, object>(StringComparer.Ordinal);
            if (!File.Exists(path)) return result;
            JObject root;
            // Strings come back as stored: none is read as a date.
            try { root = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(path), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) ?? new JObject(); }
            catch (JsonException e)
            {
                Debug.LogWarning("PlayerPrefs: cannot read " + path + ": " + e.Message);
                return result;
            }
            var ints = root["int"] as JObject;
            if (ints != null) foreach (var p in ints.Properties()) result[p.Name] = p.Value.Value<int>();
            var floats = root["float"] as JObject;
            if (floats != null) foreach (var p in floats.Properties()) result[p.Name] = p.Value.Value<float>();
            var strings = root["string"] as JObject;
            if (strings != null) foreach (var p in strings.Properties()) result[p.Name] = (string)p.Value ?? "";
            return result;
        }

        static void Set(string key, object value)
        {
            if (key == null) throw new ArgumentNullException("key");
            lock (gate) Values[key] = value;
        }

        static T Get<T>(string key, T defaultValue)
        {
            if (key == null) throw new ArgumentNullException("key");
            lock (gate)
            {
                object v;
                return Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
            }
        }

        public static void SetInt(string key, int value) { Set(key, value); }

        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }

        public static int GetInt(string key) { return Get(key, 0); }

        public static void SetFloat(string key, float value) { Set(key, value); }

        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }

        public static float GetFloat(string key) { return Get(key, 0f); }

        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }

        public static string GetString(string key) { return Get(key, ""); }

        public static bool HasKey(string key)
        {
            if (key == null) return false;
            lock (gate) return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (key == null) return;
            lock (gate) Values.Remove(key);
        }

        public static void DeleteAll()
        {
            lock (gate) Values.Clear();
        }

        /// <summary>Writes every key to the file.</summary>
        public static void Save()
        {
            lock (gate)
            {
                if (values == null) return;
                var root = new JObject { ["int"] = new JObject(), ["float"] = new JObject(), ["string"] = new JObject() };
                foreach (var pair in values)
                {
                    if (pair.Value is int) ((JObject)root["int"])[pair.Key] = (int)pair.Value;
                    else if (pair.Value is float) ((JObject)root["float"])[pair.Key] = (float)pair.Value;
                    else ((JObject)root["string"])[pair.Key] = (string)pair.Value;
                }
                var path = loadedFrom ?? FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var temp = path + ".tmp";
                File.WriteAllText(temp, root.ToString(Formatting.Indented));
                File.Move(temp, path, true);
            }
        }
    }
}
