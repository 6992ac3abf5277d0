using System.Collections.Generic;
using System.Linq;

namespace Infrastructure
{
    /// <summary>
    /// A value that changes at listed steps, read from an entity mapping step numbers to values,
    /// e.g. "upgrade-points": { "1": 10, "5": 20, "10": 40 }. Between listed steps the value of
    /// the last step reached holds.
    /// </summary>
    public class StepGrowingValue : ICreateFromConfig
    {
        private readonly SortedDictionary<int, float> steps;

        /// <summary>
        /// The highest listed step; callers treat steps above it as unavailable.
        /// </summary>
        public int LastStep => steps.Keys.Last();

        public StepGrowingValue(ConfigEntity config)
        {
            steps = new SortedDictionary<int, float>(ConfigUtils.ParseDictionarySpecificKey<int, float>(config));
        }

        /// <summary>
        /// The value of the highest listed step not above step; steps below the first listed one
        /// use the first value.
        /// </summary>
        public float GetValue(int step)
        {
            float value = steps.Values.First();
            foreach (var pair in steps)
            {
                if (pair.Key > step)
                {
                    break;
                }
                value = pair.Value;
            }
            return value;
        }
    }
}
