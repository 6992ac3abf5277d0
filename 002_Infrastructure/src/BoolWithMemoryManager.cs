using System.Collections.Generic;

namespace Infrastructure
{
    /// <summary>
    /// Chance rolls that remember earlier rolls under the same key, so results even out: after a
    /// run of misses a hit grows likelier, and right after a hit it is less likely. Over many
    /// calls the share of hits still equals the chance.
    /// </summary>
    public static class BoolWithMemoryManager
    {
        /// <summary>
        /// Chance carried over per key: the sum of the chances asked so far minus the hits given.
        /// </summary>
        private static readonly Dictionary<object, float> carriedChance = new Dictionary<object, float>();

        /// <summary>
        /// True with about the given chance (0..1), smoothed by the earlier rolls for key.
        /// A chance of 0 or less is always false.
        /// </summary>
        public static bool GetBool(object key, float chance)
        {
            if (chance <= 0f)
            {
                return false;
            }
            carriedChance.TryGetValue(key, out float carried);
            carried += chance;
            bool hit = RandomGenerator.StaticRandomValue() < carried;
            if (hit)
            {
                carried -= 1f;
            }
            carriedChance[key] = carried;
            return hit;
        }
    }
}
