// Stand-in of the Unity engine (not the engine): PlayerPrefs, kept in a JSON file in Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Small persistent settings: int, float or string values by key, saved to PlayerPrefs.json in
    /// Application.persistentDataPath after every change. A key read as another type than it holds gives the default.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";

        private static Dictionary<string, object> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        private static Dictionary<string, object> Values => values ??= Load();

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;

        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;

        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
            {
                Save();
            }
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        /// <summary>Writes the values to the file (done after every change anyway).</summary>
        public static void Save()
        {
            using (var stream = File.Create(FilePath))
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
            {
                writer.WriteStartObject();
                foreach (KeyValuePair<string, object> pair in Values)
                {
                    writer.WriteStartObject(pair.Key);
                    switch (pair.Value)
                    {
                        case int i:
                            writer.WriteString("type", "int");
                            writer.WriteNumber("value", i);
                            break;
                        case float f:
                            writer.WriteString("type", "float");
                            writer.WriteString("value", f.ToString("R", CultureInfo.InvariantCulture));
                            break;
                        default:
                            writer.WriteString("type", "string");
                            writer.WriteString("value", (string)pair.Value);
                            break;
                    }
                    writer.WriteEndObject();
                }
                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Each Set rewrites the whole file at once, whereas Unity holds changes in memory until
        /// Save is called or the application quits.
        /// </summary>
        private static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        private static Dictionary<string, object> Load()
        {
            var result = new Dictionary<string, object>();
            if (!File.Exists(FilePath))
            {
                return result;
            }
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(FilePath)))
            {
                foreach (JsonProperty property in document.RootElement.EnumerateObject())
                {
                    JsonElement value = property.Value.GetProperty("value");
                    switch (property.Value.GetProperty("type").GetString())
                    {
                        case "int":
                            result[property.Name] = value.GetInt32();
                            break;
                        case "float":
                            result[property.Name] = float.Parse(value.GetString(), CultureInfo.InvariantCulture);
                            break;
                        default:
                            result[property.Name] = value.GetString();
                            break;
                    }
                }
            }
            return result;
        }
    }
}
