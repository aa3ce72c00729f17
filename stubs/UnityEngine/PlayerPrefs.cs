// Stands in for UnityEngine.PlayerPrefs: typed keys kept in a JSON file under Application.persistentDataPath,
// loaded on first use and written on every change, so a second start sees the first one's save.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string FileName = "playerprefs.json";
        static readonly object s_Lock = new object();
        static Dictionary<string, string[]> s_Values;   // key -> [type ("int", "float", "string"), value]
        static string s_LoadedFrom;

        static Dictionary<string, string[]> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, FileName);
                if (s_Values != null && s_LoadedFrom == file) return s_Values;
                s_LoadedFrom = file;
                s_Values = new Dictionary<string, string[]>();
                if (File.Exists(file))
                {
                    try
                    {
                        s_Values = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)) ?? s_Values;
                    }
                    catch (JsonException e)
                    {
                        Debug.LogWarning("PlayerPrefs: unreadable " + file + ": " + e.Message);
                    }
                }
                return s_Values;
            }
        }

        static void Set(string key, string type, string value)
        {
            lock (s_Lock)
            {
                Values[key] = new[] { type, value };
                // Unity keeps changes in memory until Save is called or the application quits, so
                // there an unsaved change can be lost. In this stub each Set is on disk before it
                // returns.
                Write();
            }
        }

        static string Get(string key, string type)
        {
            lock (s_Lock)
            {
                return Values.TryGetValue(key, out string[] e) && e.Length == 2 && e[0] == type ? e[1] : null;
            }
        }

        static void Write()
        {
            Dictionary<string, string[]> values = Values;
            string tmp = s_LoadedFrom + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(values));
            File.Move(tmp, s_LoadedFrom, true);
        }

        public static void SetInt(string key, int value) => Set(key, "int", value.ToString(CultureInfo.InvariantCulture));

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue)
        {
            string v = Get(key, "int");
            return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
        }

        public static void SetFloat(string key, float value) => Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture));

        public static void SetString(string key, string value) => Set(key, "string", value ?? "");

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue) => Get(key, "string") ?? defaultValue;

        public static bool HasKey(string key)
        {
            lock (s_Lock) return Values.ContainsKey(key);
        }

        public static void DeleteAll()
        {
            lock (s_Lock)
            {
                Values.Clear();
                Write();
            }
        }

        public static void Save()
        {
            lock (s_Lock) Write();
        }

        // Drops the cache so the next use reads the file again (Engine.Reset).
        internal static void Forget()
        {
            lock (s_Lock)
            {
                s_Values = null;
                s_LoadedFrom = null;
            }
        }
    }
}
