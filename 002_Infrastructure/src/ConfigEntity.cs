using System.Collections.Generic;
using System.Linq;

namespace Infrastructure
{
    /// <summary>
    /// One map node of the merged config tree. Children keep the order they have in the data
    /// files; a child is either another ConfigEntity (a JSON object) or a raw leaf value: string,
    /// int, long, double, bool, null or a List&lt;object&gt; (a JSON array).
    /// Paths given to the lookup methods are dotted and relative to this node, e.g.
    /// "cooldown.time". Nothing writes into the tree once ConfigManager has built it.
    /// </summary>
    public class ConfigEntity
    {
        private readonly List<string> childNames = new List<string>();
        private readonly Dictionary<string, object> children = new Dictionary<string, object>();

        /// <summary>
        /// The last path segment: this node's key in its parent ("" for the root).
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// The full dotted path from the root, without a file name, e.g.
        /// "units.player-character.components.health". Saved in game states and resolved again
        /// with GetChild on the root.
        /// </summary>
        public string ConfigPath { get; }

        /// <summary>
        /// All child keys, entity and scalar alike, in file order.
        /// </summary>
        public string[] ChildNames => childNames.ToArray();

        public ConfigEntity(string key, string configPath)
        {
            Key = key;
            ConfigPath = configPath;
        }

        /// <summary>
        /// The path a child with the given key has below this node.
        /// </summary>
        public string GetChildPath(string childKey)
        {
            return string.IsNullOrEmpty(ConfigPath) ? childKey : ConfigPath + "." + childKey;
        }

        /// <summary>
        /// Sets a direct child. A key already present keeps its place in the order; only
        /// ConfigManager calls this while building the tree.
        /// </summary>
        public void SetChild(string childKey, object value)
        {
            if (!children.ContainsKey(childKey))
            {
                childNames.Add(childKey);
            }
            children[childKey] = value;
        }

        /// <summary>
        /// The raw direct child, or null when absent.
        /// </summary>
        public object GetDirectChild(string childKey)
        {
            children.TryGetValue(childKey, out object value);
            return value;
        }

        /// <summary>
        /// Walks the dotted path. Returns false when any segment is missing or a segment before
        /// the last one is not an entity.
        /// </summary>
        public bool TryGetRaw(string path, out object value)
        {
            value = null;
            ConfigEntity node = this;
            string[] parts = path.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                if (node == null || !node.children.TryGetValue(parts[i], out object child))
                {
                    return false;
                }
                if (i == parts.Length - 1)
                {
                    value = child;
                    return true;
                }
                node = child as ConfigEntity;
            }
            return false;
        }

        /// <summary>
        /// The value at the path converted to T (see ConfigUtils.ParseConfigValue). A missing path
        /// throws: callers use GetValue for values the data must supply.
        /// </summary>
        public T GetValue<T>(string path)
        {
            if (!TryGetRaw(path, out object raw))
            {
                throw new LoggedException("Config value missing: {0}", FullPath(path));
            }
            return ConfigUtils.ConvertValue<T>(raw, FullPath(path));
        }

        /// <summary>
        /// The value at the path converted to T, or default(T) (null for types and classes) when
        /// the path is missing.
        /// </summary>
        public T GetValueOrDefault<T>(string path)
        {
            return GetValueOrDefault(path, default(T));
        }

        /// <summary>
        /// The value at the path converted to T, or def when the path is missing.
        /// </summary>
        public T GetValueOrDefault<T>(string path, T def)
        {
            if (!TryGetRaw(path, out object raw))
            {
                return def;
            }
            return ConfigUtils.ConvertValue<T>(raw, FullPath(path));
        }

        /// <summary>
        /// The entity at the path. A missing path throws unless required is false, in which case
        /// null is returned without logging.
        /// </summary>
        public ConfigEntity GetChild(string path, bool required = true)
        {
            if (TryGetRaw(path, out object raw) && raw is ConfigEntity entity)
            {
                return entity;
            }
            if (required)
            {
                throw new LoggedException("Config entity missing: {0}", FullPath(path));
            }
            return null;
        }

        /// <summary>
        /// True when a value of any kind, scalar or entity, exists at the dotted path.
        /// </summary>
        public bool HasChild(string path)
        {
            return TryGetRaw(path, out _);
        }

        /// <summary>
        /// Same as HasChild.
        /// </summary>
        public bool HasPath(string path)
        {
            return TryGetRaw(path, out _);
        }

        /// <summary>
        /// True when the value at the key is a collection: an entity or a list. A scalar gives
        /// false, which lets a property be written either as one key or as a set of keys.
        /// </summary>
        public bool HasConfigEntityChild(string path)
        {
            return TryGetRaw(path, out object raw) && (raw is ConfigEntity || raw is List<object>);
        }

        /// <summary>
        /// The entity-valued children in file order; scalar and list children are skipped.
        /// </summary>
        public IEnumerable<ConfigEntity> GetChildEntities()
        {
            return childNames.Select(x => children[x]).OfType<ConfigEntity>().ToList();
        }

        public override string ToString()
        {
            return ConfigPath;
        }

        private string FullPath(string path)
        {
            return GetChildPath(path);
        }
    }
}
