using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Reads typed values out of config entities. Every method can be called as an extension or
    /// in static form (ConfigUtils.ParseSet(config, "x")). When a path is missing, the Parse
    /// methods return an empty, mutable collection, so data only has to list what it uses.
    ///
    /// Written forms accepted by the conversion (ParseConfigValue):
    /// numbers and strings convert both ways; Vector2, Vector3 and GridPosition are lists
    /// [x, y(, z)] or entities {x, y(, z)}; Color is "#RRGGBB", "#RRGGBBAA" or a list [r, g, b(, a)] of 0..1
    /// values; RangeValue is a number, "min-max", [min, max] or {min, max}; a TypeBase subclass is
    /// its key; an ICreateFromConfig class is built from its entity and an ICreateFromString class
    /// from the text; dictionaries are entities whose keys and values are converted in turn.
    /// </summary>
    public static class ConfigUtils
    {
        /// <summary>
        /// Converts a raw config value (as returned by GetValue&lt;object&gt;) to T.
        /// </summary>
        public static T ParseConfigValue<T>(this object raw)
        {
            return ConvertValue<T>(raw, null);
        }

        /// <summary>
        /// Same as config.GetValue&lt;T&gt;(path).
        /// </summary>
        public static T ParseConfigValue<T>(this ConfigEntity config, string path)
        {
            return config.GetValue<T>(path);
        }

        /// <summary>
        /// Same as config.GetValueOrDefault(path, def).
        /// </summary>
        public static T ParseConfigValue<T>(this ConfigEntity config, string path, T def)
        {
            return config.GetValueOrDefault(path, def);
        }

        /// <summary>
        /// Maps each child key of the entity at path (the entity itself when path is null) to its
        /// value converted to V, in file order.
        /// </summary>
        public static Dictionary<string, V> ParseDictionary<V>(this ConfigEntity config, string path = null)
        {
            return ParseDictionarySpecificKey<string, V>(config, path);
        }

        /// <summary>
        /// Like ParseDictionary&lt;TIn&gt;, then each value is handed with its key to conv. A null
        /// config gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, TOut> ParseDictionary<TIn, TOut>(ConfigEntity config, string path, Func<TIn, string, TOut> conv)
        {
            var result = new Dictionary<string, TOut>();
            foreach (var pair in ParseDictionary<TIn>(config, path))
            {
                result[pair.Key] = conv(pair.Value, pair.Key);
            }
            return result;
        }

        /// <summary>
        /// Like ParseDictionary, but the keys are converted too: to int by parsing, to a type
        /// through TypesManager, to an enum by name, and so on.
        /// </summary>
        public static Dictionary<K, V> ParseDictionarySpecificKey<K, V>(this ConfigEntity config, string path = null)
        {
            var result = new Dictionary<K, V>();
            ConfigEntity source = GetEntityOrNull(config, path);
            if (source == null)
            {
                return result;
            }
            foreach (string childKey in source.ChildNames)
            {
                string context = source.GetChildPath(childKey);
                result[ConvertValue<K>(childKey, context)] = ConvertValue<V>(source.GetDirectChild(childKey), context);
            }
            return result;
        }

        /// <summary>
        /// A set of strings: a list gives its elements, a single value gives one element and an
        /// entity gives its child keys.
        /// </summary>
        public static HashSet<string> ParseSet(this ConfigEntity config, string path)
        {
            var result = new HashSet<string>();
            if (config == null || !config.TryGetRaw(path, out object raw) || raw == null)
            {
                return result;
            }
            if (raw is List<object> list)
            {
                foreach (object element in list)
                {
                    result.Add(ConvertValue<string>(element, config.GetChildPath(path)));
                }
            }
            else if (raw is ConfigEntity entity)
            {
                result.UnionWith(entity.ChildNames);
            }
            else
            {
                result.Add(ConvertValue<string>(raw, config.GetChildPath(path)));
            }
            return result;
        }

        /// <summary>
        /// ParseSet with every element converted to T, e.g. type keys to their types.
        /// </summary>
        public static HashSet<T> ParseSetType<T>(this ConfigEntity config, string path)
        {
            return new HashSet<T>(ParseSet(config, path).Select(x => ConvertValue<T>(x, config.GetChildPath(path))));
        }

        /// <summary>
        /// A number, or a list of numbers that are multiplied together (e.g. [100, 1.5] for a
        /// base value and a factor). The path must exist.
        /// </summary>
        public static float ParseMultiNumber(this ConfigEntity config, string path)
        {
            return MultiNumber(config.GetValue<object>(path), config.GetChildPath(path));
        }

        /// <summary>
        /// As ParseMultiNumber, but def is returned when the path is missing.
        /// </summary>
        public static float ParseMultiNumber(this ConfigEntity config, string path, float def)
        {
            return config.TryGetRaw(path, out object raw) ? MultiNumber(raw, config.GetChildPath(path)) : def;
        }

        /// <summary>
        /// Parses "#RRGGBB" or "#RRGGBBAA" (the "#" may be left out).
        /// </summary>
        public static Color ParseColor(string text)
        {
            string hex = text.Trim().TrimStart('#');
            if (hex.Length != 6 && hex.Length != 8)
            {
                throw new LoggedException("Not a colour: {0}", text);
            }
            float Channel(int index) => int.Parse(hex.Substring(index * 2, 2), NumberStyles.HexNumber) / 255f;
            return new Color(Channel(0), Channel(1), Channel(2), hex.Length == 8 ? Channel(3) : 1f);
        }

        /// <summary>
        /// Converts a raw value to T; context (a config path) is only used in error messages.
        /// </summary>
        public static T ConvertValue<T>(object raw, string context)
        {
            object value = ConvertValue(raw, typeof(T), context);
            return value == null ? default(T) : (T)value;
        }

        /// <summary>
        /// The conversion behind GetValue and ParseConfigValue (see the class summary). A JSON
        /// null gives null, or the default of a value type.
        /// </summary>
        public static object ConvertValue(object raw, Type type, string context)
        {
            if (raw == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(raw))
            {
                return raw;
            }
            try
            {
                return ConvertTo(raw, type, context);
            }
            catch (LoggedException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new LoggedException("Cannot read config value {0} ({1}) as {2}: {3}", context, raw, type.Name, e.Message);
            }
        }

        private static object ConvertTo(object raw, Type type, string context)
        {
            if (type == typeof(string))
            {
                return Convert.ToString(raw, CultureInfo.InvariantCulture);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, raw.ToString());
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Vector3))
            {
                float[] parts = NumberParts(raw, "x", "y", "z");
                return new Vector3(parts[0], parts[1], parts.Length > 2 ? parts[2] : 0f);
            }
            if (type == typeof(Vector2))
            {
                float[] parts = NumberParts(raw, "x", "y");
                return new Vector2(parts[0], parts[1]);
            }
            if (type == typeof(Color))
            {
                if (raw is string text)
                {
                    return ParseColor(text);
                }
                float[] parts = NumberParts(raw, "r", "g", "b", "a");
                return new Color(parts[0], parts[1], parts[2], parts.Length > 3 ? parts[3] : 1f);
            }
            if (type == typeof(GridPosition))
            {
                float[] parts = NumberParts(raw, "x", "y");
                return new GridPosition((int)parts[0], (int)parts[1]);
            }
            if (type == typeof(RangeValue))
            {
                return RangeValue.FromConfig(raw);
            }
            if (typeof(TypeBase).IsAssignableFrom(type))
            {
                return TypesManager.Instance.GetByKey(type, raw.ToString());
            }
            if (typeof(ICreateFromConfig).IsAssignableFrom(type) && raw is ConfigEntity entity)
            {
                return Activator.CreateInstance(type, entity);
            }
            if (typeof(ICreateFromString).IsAssignableFrom(type))
            {
                return Activator.CreateInstance(type, Convert.ToString(raw, CultureInfo.InvariantCulture));
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>) && raw is ConfigEntity dictEntity)
            {
                Type[] args = type.GetGenericArguments();
                var dict = (IDictionary)Activator.CreateInstance(type);
                foreach (string childKey in dictEntity.ChildNames)
                {
                    string childContext = dictEntity.GetChildPath(childKey);
                    dict[ConvertValue(childKey, args[0], childContext)] = ConvertValue(dictEntity.GetDirectChild(childKey), args[1], childContext);
                }
                return dict;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && raw is List<object> rawList)
            {
                Type elementType = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                foreach (object element in rawList)
                {
                    list.Add(ConvertValue(element, elementType, context));
                }
                return list;
            }
            throw new LoggedException("Cannot read config value {0} ({1}) as {2}", context, raw, type.Name);
        }

        /// <summary>
        /// The numbers of a list value, or of the named children of an entity value (missing
        /// trailing names are left out).
        /// </summary>
        private static float[] NumberParts(object raw, params string[] names)
        {
            if (raw is List<object> list)
            {
                return list.Select(x => Convert.ToSingle(x, CultureInfo.InvariantCulture)).ToArray();
            }
            if (raw is ConfigEntity entity)
            {
                return names.TakeWhile(entity.HasChild).Select(x => entity.GetValue<float>(x)).ToArray();
            }
            throw new LoggedException("Expected a list of numbers but got {0}", raw);
        }

        private static float MultiNumber(object raw, string context)
        {
            if (raw is List<object> list)
            {
                return list.Aggregate(1f, (product, x) => product * ConvertValue<float>(x, context));
            }
            return ConvertValue<float>(raw, context);
        }

        private static ConfigEntity GetEntityOrNull(ConfigEntity config, string path)
        {
            if (config == null || path == null)
            {
                return config;
            }
            return config.GetChild(path, false);
        }
    }
}
