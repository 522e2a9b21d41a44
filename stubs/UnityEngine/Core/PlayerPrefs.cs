// Stand-in for UnityEngine.PlayerPrefs: a plain stand-in, not Unity's code.
// Kept in PlayerPrefs.json under persistentDataPath: read when first used (again if the path changes), written on each Set.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static string loadedFrom;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    loadedFrom = path;
                    values = new Dictionary<string, object>();
                    try
                    {
                        if (File.Exists(path))
                        {
                            values = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) ?? values;
                        }
                    }
                    catch (Exception e) when (e is IOException || e is JsonException)
                    {
                        Debug.LogError($"PlayerPrefs: could not read {path}: {e.Message}");
                    }
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
            => Values.TryGetValue(key, out object value) && value is long or int ? Convert.ToInt32(value) : defaultValue;

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            // The whole file is rewritten on every SetInt, unlike Unity, which keeps changes in
            // memory until PlayerPrefs.Save or quitting.
            File.WriteAllText(loadedFrom, JsonConvert.SerializeObject(values));
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
    }
}
