namespace Infrastructure
{
    /// <summary>
    /// Random numbers for map generation. An instance made with a seed gives the same sequence
    /// for the same seed; one made without a seed takes its seed from the shared source, so it
    /// still follows the game seed (UnityEngine.Random.InitState at game start).
    /// The static methods draw from that shared source.
    /// </summary>
    public class RandomGenerator
    {
        private readonly System.Random random;

        public RandomGenerator() : this(UnityEngine.Random.Range(int.MinValue, int.MaxValue))
        {
        }

        public RandomGenerator(int seed)
        {
            random = new System.Random(seed);
        }

        /// <summary>
        /// An int in [min, max), max excluded; min when the range is empty.
        /// </summary>
        public int RangeInt(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }
            return random.Next(min, max);
        }

        /// <summary>
        /// An int in [min, max), max excluded, from the shared source.
        /// </summary>
        public static int StaticInt(int min, int max)
        {
            return UnityEngine.Random.Range(min, max);
        }

        /// <summary>
        /// A float in [min, max] from the shared source.
        /// </summary>
        public static float StaticFloat(float min, float max)
        {
            return UnityEngine.Random.Range(min, max);
        }

        /// <summary>
        /// A float in [0, 1] from the shared source.
        /// </summary>
        public static float StaticRandomValue()
        {
            return UnityEngine.Random.value;
        }
    }
}
