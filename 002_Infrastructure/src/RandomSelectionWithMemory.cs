using System;
using System.Collections.Generic;
using System.Linq;

namespace Infrastructure
{
    /// <summary>
    /// Picks keys by chance, remembering earlier picks so the results follow the chances more
    /// evenly than independent rolls: a key picked more often than its share becomes less likely
    /// for a while, one picked less often more likely.
    /// memory (0..1) is how much of that imbalance is kept from one pick to the next: 0 makes
    /// picks independent, values near 1 even them out strongly.
    /// </summary>
    public class RandomSelectionWithMemory<T>
    {
        /// <summary>
        /// Each key's share of the total chance.
        /// </summary>
        private readonly Dictionary<T, float> shares;

        /// <summary>
        /// Per key: how much it is owed (positive) or has had too much (negative), added to its
        /// share when picking.
        /// </summary>
        private readonly Dictionary<T, float> imbalance;

        private readonly float memory;

        public RandomSelectionWithMemory(Dictionary<T, float> chances, float memory)
        {
            float total = chances.Values.Where(x => x > 0f).Sum();
            shares = chances.ToDictionary(x => x.Key, x => x.Value > 0f && total > 0f ? x.Value / total : 0f);
            imbalance = chances.ToDictionary(x => x.Key, x => 0f);
            this.memory = memory;
        }

        /// <summary>
        /// Picks a key and remembers the pick.
        /// </summary>
        public T GetRandomKey()
        {
            return GetRandomKey(null);
        }

        /// <summary>
        /// Picks a key among those that pass filter (all when filter is null) and remembers the
        /// pick; default when no key passes.
        /// </summary>
        public T GetRandomKey(Func<T, bool> filter)
        {
            var candidates = shares.Keys.Where(x => filter == null || filter(x)).ToList();
            if (candidates.Count == 0)
            {
                return default;
            }

            Func<T, float> owedChance = x => Math.Max(0f, shares[x] + imbalance[x]);
            T picked;
            if (candidates.Sum(owedChance) > 0f)
            {
                picked = Utils.GetRandomByChances(candidates, owedChance);
            }
            else if (candidates.Sum(x => shares[x]) > 0f)
            {
                // Every candidate has had more than its share lately: use the plain chances.
                picked = Utils.GetRandomByChances(candidates, x => shares[x]);
            }
            else
            {
                picked = candidates.GetRandomElement();
            }
            RecordChoice(picked);
            return picked;
        }

        /// <summary>
        /// Remembers picks made elsewhere, as if each key had been picked the given number of
        /// times.
        /// </summary>
        public void SimulateChoices(Dictionary<T, int> choices)
        {
            foreach (var pair in choices)
            {
                for (int i = 0; i < pair.Value; i++)
                {
                    RecordChoice(pair.Key);
                }
            }
        }

        private void RecordChoice(T picked)
        {
            foreach (var key in shares.Keys.ToList())
            {
                float owed = imbalance[key] + shares[key] - (EqualityComparer<T>.Default.Equals(key, picked) ? 1f : 0f);
                imbalance[key] = owed * memory;
            }
        }
    }
}
