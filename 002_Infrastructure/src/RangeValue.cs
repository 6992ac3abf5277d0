using System;
using System.Collections.Generic;
using System.Globalization;

namespace Infrastructure
{
    /// <summary>
    /// A closed range of floats, used for random amounts ("walk-speed": [1, 2]) and as the keys of
    /// RangeDefintions ("0-1000"). Saved inside game states, e.g. raid plan threat timings.
    /// </summary>
    [Serializable]
    public class RangeValue
    {
        /// <summary>
        /// Resolution of random floats drawn from a RandomGenerator, which only gives ints.
        /// </summary>
        private const int FractionSteps = 1 << 24;

        public float min;
        public float max;

        /// <summary>
        /// A range holding the single value v.
        /// </summary>
        public RangeValue(float v)
        {
            min = v;
            max = v;
        }

        public RangeValue(float min, float max)
        {
            this.min = min;
            this.max = max;
        }

        /// <summary>
        /// Parses "a" (a single value) or "a-b", e.g. "3", "0-1000" or "0.5-1.5". A leading minus
        /// belongs to the first number.
        /// </summary>
        public RangeValue(string text)
        {
            int separator = text.IndexOf('-', 1);
            if (separator < 0)
            {
                min = max = float.Parse(text, CultureInfo.InvariantCulture);
            }
            else
            {
                min = float.Parse(text.Substring(0, separator), CultureInfo.InvariantCulture);
                max = float.Parse(text.Substring(separator + 1), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Builds a range from a raw config value: a number, a "min-max" string, a list
        /// [min, max] or an entity {min, max}.
        /// </summary>
        public static RangeValue FromConfig(object raw)
        {
            switch (raw)
            {
                case string text:
                    return new RangeValue(text);
                case List<object> list:
                    return new RangeValue(Convert.ToSingle(list[0], CultureInfo.InvariantCulture),
                        Convert.ToSingle(list[list.Count - 1], CultureInfo.InvariantCulture));
                case ConfigEntity entity:
                    return new RangeValue(entity.GetValue<float>("min"), entity.GetValue<float>("max"));
                default:
                    return new RangeValue(Convert.ToSingle(raw, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// A float in the range, drawn from random, or from the shared source when random is null.
        /// </summary>
        public float GetRandomFloat(RandomGenerator random = null)
        {
            if (random == null)
            {
                return RandomGenerator.StaticFloat(min, max);
            }
            return Lerp(random.RangeInt(0, FractionSteps + 1) / (float)FractionSteps);
        }

        /// <summary>
        /// A whole number from the floor of min to the floor of max, both included, so
        /// RangeValue(2, 4) gives 2, 3 or 4.
        /// </summary>
        public int GetRandomInt(RandomGenerator random = null)
        {
            int low = (int)Math.Floor(min);
            int high = (int)Math.Floor(max) + 1;
            return random == null ? RandomGenerator.StaticInt(low, high) : random.RangeInt(low, high);
        }

        /// <summary>
        /// True when value lies in the range, both ends included.
        /// </summary>
        public bool IsInRange(float value)
        {
            return value >= min && value <= max;
        }

        /// <summary>
        /// The point at fraction t of the range: 0 gives min and 1 gives max. t is not clamped.
        /// </summary>
        public float Lerp(float t)
        {
            return min + (max - min) * t;
        }

        public override string ToString()
        {
            return min == max
                ? min.ToString(CultureInfo.InvariantCulture)
                : min.ToString(CultureInfo.InvariantCulture) + "-" + max.ToString(CultureInfo.InvariantCulture);
        }
    }
}
