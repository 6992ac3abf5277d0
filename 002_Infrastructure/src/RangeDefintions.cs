using System;
using System.Collections.Generic;
using System.Linq;

namespace Infrastructure
{
    /// <summary>
    /// Values chosen by where a number falls, read from an entity whose keys are ranges, e.g.
    /// { "0-1000": 1, "1000-5000": 1.5 }. (The class name keeps its historic spelling.)
    /// </summary>
    public class RangeDefintions<T>
    {
        private readonly List<KeyValuePair<RangeValue, T>> entries = new List<KeyValuePair<RangeValue, T>>();

        /// <summary>
        /// Values are converted to T by the config conversion. A null config gives no ranges.
        /// </summary>
        public RangeDefintions(ConfigEntity config)
            : this(config, (raw, key) => ConfigUtils.ConvertValue<T>(raw, config.GetChildPath(key)))
        {
        }

        /// <summary>
        /// Each raw child value is handed to conv together with its range key as written.
        /// </summary>
        public RangeDefintions(ConfigEntity config, Func<object, string, T> conv)
        {
            if (config == null)
            {
                return;
            }
            foreach (string key in config.ChildNames)
            {
                entries.Add(new KeyValuePair<RangeValue, T>(new RangeValue(key), conv(config.GetDirectChild(key), key)));
            }
        }

        public T GetValue(float x)
        {
            return GetValue(x, out _);
        }

        /// <summary>
        /// The value of the first range (in file order) holding x; rangeStart is that range's
        /// start. Outside every range the nearest end is used: below all ranges the lowest one,
        /// above them the highest one. With no ranges default(T) is returned.
        /// </summary>
        public T GetValue(float x, out float rangeStart)
        {
            rangeStart = 0f;
            if (entries.Count == 0)
            {
                return default(T);
            }
            var match = entries.FirstOrDefault(e => e.Key.IsInRange(x));
            if (match.Key == null)
            {
                match = x < entries.Min(e => e.Key.min)
                    ? entries.OrderBy(e => e.Key.min).First()
                    : entries.OrderByDescending(e => e.Key.max).First();
            }
            rangeStart = match.Key.min;
            return match.Value;
        }
    }
}
