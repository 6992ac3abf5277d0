using System.Collections.Generic;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Holds the texts loaded from the text data files. Keys are dotted paths into the text tree,
    /// so "windows.newgame.title" may be written nested or as one flat key with dots. Lists of
    /// strings are name pools (e.g. "city-names"). Game code reaches it through TextUtils.
    /// </summary>
    public class TextsManager
    {
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();
        private readonly Dictionary<string, List<string>> namePools = new Dictionary<string, List<string>>();
        private readonly HashSet<string> reportedMissing = new HashSet<string>();

        public TextsManager(ConfigEntity textData)
        {
            Flatten(textData, "");
        }

        public bool HasKey(string key)
        {
            return texts.ContainsKey(key);
        }

        /// <summary>
        /// The text for the key, formatted with args as in string.Format when args are given.
        /// A missing key returns the key itself and is logged once.
        /// </summary>
        public string GetText(string key, params object[] args)
        {
            if (!texts.ContainsKey(key))
            {
                if (reportedMissing.Add(key))
                {
                    Debug.LogWarning("Missing text: " + key);
                }
                return key;
            }
            return GetTextOrDefault(key, key, args);
        }

        /// <summary>
        /// Like GetText, but a missing key returns def (which may be null) without logging.
        /// </summary>
        public string GetTextOrDefault(string key, string def, params object[] args)
        {
            if (!texts.TryGetValue(key, out string text))
            {
                return def;
            }
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }

        /// <summary>
        /// A random entry of the name pool; an unknown or empty pool gives the pool name.
        /// </summary>
        public string GetRandomNameFromPool(string pool)
        {
            if (!namePools.TryGetValue(pool, out List<string> names) || names.Count == 0)
            {
                Debug.LogWarning("Missing name pool: " + pool);
                return pool;
            }
            return names[RandomGenerator.StaticInt(0, names.Count)];
        }

        private void Flatten(ConfigEntity entity, string prefix)
        {
            foreach (string childKey in entity.ChildNames)
            {
                string key = prefix + childKey;
                object value = entity.GetDirectChild(childKey);
                if (value is ConfigEntity child)
                {
                    Flatten(child, key + ".");
                }
                else if (value is List<object> list)
                {
                    namePools[key] = list.ConvertAll(x => ConfigUtils.ConvertValue<string>(x, key));
                }
                else
                {
                    texts[key] = ConfigUtils.ConvertValue<string>(value, key);
                }
            }
        }
    }
}
