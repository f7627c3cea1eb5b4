// Stand-in for UnityEngine (core module): PlayerPrefs, kept in memory; where the start names a file
// (Engine.KeepPlayerPrefs), read from it when the player starts and written to it by Save, as Unity keeps them on disk.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        internal static string File;

        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();

        // The file holds each key with its kind, so an int stays an int: {"key": {"int": 1}}.
        public static void Save()
        {
            if (File == null) return;
            var all = new JObject();
            foreach (var pair in Values)
                all[pair.Key] = new JObject { [pair.Value is string ? "string" : pair.Value is int ? "int" : "float"] = JToken.FromObject(pair.Value) };
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(File)));
            System.IO.File.WriteAllText(File, all.ToString(Formatting.Indented));
        }

        internal static void Load(string file)
        {
            File = file;
            Values.Clear();
            if (file == null || !System.IO.File.Exists(file)) return;
            foreach (var pair in JObject.Parse(System.IO.File.ReadAllText(file)))
                if (pair.Value is JObject kind && kind.First is JProperty value)
                    Values[pair.Key] = value.Name == "string" ? (string)value.Value : value.Name == "int" ? (object)(int)value.Value : (float)value.Value;
        }
    }
}
