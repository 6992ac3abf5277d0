using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Smooth noise maps (Perlin noise) for organic-looking shapes such as city quarter borders.
    /// </summary>
    public static class PerlinGenerator
    {
        /// <summary>
        /// A width x height map of Perlin noise whose features are about scale tiles across. Each
        /// map samples the noise at a random offset (from random, or the shared source when null),
        /// so maps made one after another differ.
        /// </summary>
        public static float[,] GeneratePerlinMap(int width, int height, int scale, RandomGenerator random)
        {
            float offsetX = random != null ? random.RangeInt(0, 100000) : RandomGenerator.StaticFloat(0f, 100000f);
            float offsetY = random != null ? random.RangeInt(0, 100000) : RandomGenerator.StaticFloat(0f, 100000f);
            var map = new float[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    map[x, y] = Mathf.PerlinNoise(offsetX + (float)x / scale, offsetY + (float)y / scale);
                }
            }
            return map;
        }

        /// <summary>
        /// Stretches the map's values linearly to fill 0..1 (the lowest becomes 0, the highest 1);
        /// changes the map in place and returns it.
        /// </summary>
        public static float[,] NormalizeMap(int width, int height, float[,] map)
        {
            float min = float.MaxValue;
            float max = float.MinValue;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    min = Mathf.Min(min, map[x, y]);
                    max = Mathf.Max(max, map[x, y]);
                }
            }
            float range = max - min;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    map[x, y] = range > 0f ? (map[x, y] - min) / range : 0f;
                }
            }
            return map;
        }
    }
}
