// Stand-in for Unity's PlayerPrefs (kept in one file) and JsonUtility (handed on to LitJson).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    // The file is named by the environment variable BURGERIDLE_PREFS, else PlayerPrefs.txt in the working
    // directory; it is read at first use and written by Save() (and when the player quits).
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        private static string FilePath => Environment.GetEnvironmentVariable("BURGERIDLE_PREFS") is string p && p != "" ? p : "PlayerPrefs.txt";

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return values;
                foreach (var line in File.ReadAllLines(FilePath, Encoding.UTF8))
                {
                    var parts = line.Split('\t');
                    if (parts.Length != 3) continue;
                    string key = Unescape(parts[1]), value = Unescape(parts[2]);
                    var inv = CultureInfo.InvariantCulture;
                    values[key] = parts[0] switch
                    {
                        "int" => int.Parse(value, inv),
                        "float" => float.Parse(value, inv),
                        _ => value,
                    };
                }
                return values;
            }
        }

        /// <summary>
        /// Not part of Unity's API: drops the cached values without saving, so the next read loads
        /// the file again and unsaved changes are lost.
        /// </summary>
        internal static void Unload()
        {
            values = null;
        }

        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        private static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value;

        public static void SetFloat(string key, float value) => Values[key] = value;

        public static void SetString(string key, string value) => Values[key] = value ?? "";

        public static void DeleteKey(string key) => Values.Remove(key);

        public static void DeleteAll() => Values.Clear();

        public static void Save()
        {
            if (values == null) return;
            var sb = new StringBuilder();
            foreach (var pair in values)
            {
                string type = pair.Value is int ? "int" : pair.Value is float ? "float" : "string";
                string value = pair.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                sb.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(value)).Append('\n');
            }
            File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Unity's JsonUtility writes only public and [SerializeField] fields; this stub hands the
        /// object to LitJson's mapper, which also writes public properties and skips private
        /// fields.
        /// </summary>
        public static string ToJson(object obj) => LitJson.JsonMapper.ToJson(obj);

        public static T FromJson<T>(string json) => LitJson.JsonMapper.ToObject<T>(json);
    }
}
