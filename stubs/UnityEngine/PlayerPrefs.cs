// Stand-in for Unity's UnityEngine (the engine API this project calls), written for this build.
// PlayerPrefs: keys kept in <persistentDataPath>/PlayerPrefs.json, read on first use, written by Save() and at quit.
// File: {"ints":{key:int}, "floats":{key:float}, "strings":{key:string}}.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        /// <summary>
        /// Drops the cached keys so that the next access rereads the file; Unity's PlayerPrefs has
        /// no such member.
        /// </summary>
        internal static void Unload() => values = null;

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return values;
                using var doc = JsonDocument.Parse(File.ReadAllText(FilePath));
                foreach (var section in doc.RootElement.EnumerateObject())
                    foreach (var p in section.Value.EnumerateObject())
                        values[p.Name] = section.Name == "ints" ? p.Value.GetInt32()
                                       : section.Name == "floats" ? p.Value.GetSingle() : (object)p.Value.GetString();
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";

        public static void Save()
        {
            if (values == null) return;
            using var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
            {
                w.WriteStartObject();
                foreach (var section in new[] { "ints", "floats", "strings" })
                {
                    w.WriteStartObject(section);
                    foreach (var kv in values)
                        if (kv.Value is int i && section == "ints") w.WriteNumber(kv.Key, i);
                        else if (kv.Value is float f && section == "floats") w.WriteNumber(kv.Key, f);
                        else if (kv.Value is string s && section == "strings") w.WriteString(kv.Key, s);
                    w.WriteEndObject();
                }
                w.WriteEndObject();
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllBytes(FilePath, stream.ToArray());
        }
    }
}
