using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Loads the JSON data files into two merged trees: config (the game data) and texts (the
    /// text data for TextsManager). Every file name is looked up under every search path, in
    /// path order and then file order, as the text asset "&lt;path&gt;/&lt;file&gt;" in Resources
    /// (e.g. "Data/Config", then "Data/ironman/Config"). A file missing under a path is skipped,
    /// so a game-mode folder holds only what it changes.
    /// Later files are deep-merged over earlier ones: objects merge key by key, keeping the
    /// order in which keys first appeared; a scalar or list replaces the earlier value.
    /// Comments and trailing commas are allowed in the files.
    /// </summary>
    public class ConfigManager
    {
        private static readonly JsonDocumentOptions jsonOptions = new JsonDocumentOptions
        {
            CommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        /// <summary>
        /// Root of the merged game data; its keys are the section names ("config", "mapobjects"...).
        /// </summary>
        public readonly ConfigEntity config = new ConfigEntity("", "");

        /// <summary>
        /// Root of the merged text data.
        /// </summary>
        public readonly ConfigEntity texts = new ConfigEntity("", "");

        public ConfigManager(string[] configFiles, string[] textFiles, IEnumerable<string> paths)
        {
            foreach (string path in paths)
            {
                // Game-mode paths are built with the platform separator, but resource paths
                // always use '/'.
                string resourcePath = path.Replace('\\', '/');
                LoadFiles(config, resourcePath, configFiles);
                LoadFiles(texts, resourcePath, textFiles);
            }
        }

        /// <summary>
        /// Parses one JSON document and deep-merges it into root; used for every loaded file.
        /// </summary>
        public static void MergeJson(ConfigEntity root, string json, string sourceName)
        {
            JsonNode node = JsonNode.Parse(json, null, jsonOptions);
            if (!(node is JsonObject jsonObject))
            {
                throw new LoggedException("Data file {0} must hold a JSON object", sourceName);
            }
            MergeObject(root, jsonObject);
        }

        private static void LoadFiles(ConfigEntity root, string path, string[] files)
        {
            foreach (string file in files)
            {
                TextAsset asset = Resources.Load<TextAsset>(path + "/" + file);
                if (asset != null)
                {
                    MergeJson(root, asset.text, path + "/" + file);
                }
            }
        }

        private static void MergeObject(ConfigEntity target, JsonObject source)
        {
            foreach (var property in source)
            {
                if (property.Value is JsonObject childObject)
                {
                    if (!(target.GetDirectChild(property.Key) is ConfigEntity childEntity))
                    {
                        childEntity = new ConfigEntity(property.Key, target.GetChildPath(property.Key));
                        target.SetChild(property.Key, childEntity);
                    }
                    MergeObject(childEntity, childObject);
                }
                else
                {
                    target.SetChild(property.Key, ToValue(property.Value, property.Key, target.GetChildPath(property.Key)));
                }
            }
        }

        /// <summary>
        /// Objects become entities, arrays List&lt;object&gt;; whole numbers become int (long when
        /// too large) and other numbers double.
        /// </summary>
        private static object ToValue(JsonNode node, string key, string path)
        {
            switch (node)
            {
                case null:
                    return null;
                case JsonObject jsonObject:
                    var entity = new ConfigEntity(key, path);
                    MergeObject(entity, jsonObject);
                    return entity;
                case JsonArray array:
                    var list = new List<object>();
                    for (int i = 0; i < array.Count; i++)
                    {
                        string index = i.ToString(CultureInfo.InvariantCulture);
                        list.Add(ToValue(array[i], index, path + "." + index));
                    }
                    return list;
            }

            JsonElement element = node.GetValue<JsonElement>();
            switch (element.ValueKind)
            {
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                case JsonValueKind.Number:
                    if (element.TryGetInt32(out int intValue))
                    {
                        return intValue;
                    }
                    if (element.TryGetInt64(out long longValue))
                    {
                        return longValue;
                    }
                    return element.GetDouble();
                default:
                    return null;
            }
        }
    }
}
