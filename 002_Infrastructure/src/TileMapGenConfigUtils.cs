using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Config readers of the map generation steps, for values given either in tiles or as a
    /// fraction of the map size (TileBasedMapGenerator.sizeRef).
    /// </summary>
    public static class TileMapGenConfigUtils
    {
        /// <summary>
        /// A whole number is taken as is; a number written with a fraction part (0.25) is that
        /// fraction of sizeRef, rounded. A missing path throws.
        /// </summary>
        public static int GetIntAbsOrRel(this ConfigEntity config, string path, int sizeRef)
        {
            return ToAbsolute(config.GetValue<object>(path), sizeRef);
        }

        /// <summary>
        /// As above, with def when the path is missing.
        /// </summary>
        public static int GetIntAbsOrRel(this ConfigEntity config, string path, int sizeRef, int def)
        {
            return config.TryGetRaw(path, out object raw) ? ToAbsolute(raw, sizeRef) : def;
        }

        /// <summary>
        /// A 2D value of fractions of the map size, e.g. [0.5, 0.5] for the centre, as a tile.
        /// </summary>
        public static GridPosition GetGridFromFloatAndMul(this ConfigEntity config, string path, int sizeRef)
        {
            var value = config.GetValue<Vector2>(path);
            return new GridPosition(Mathf.RoundToInt(value.x * sizeRef), Mathf.RoundToInt(value.y * sizeRef));
        }

        private static int ToAbsolute(object raw, int sizeRef)
        {
            if (raw is double || raw is float)
            {
                return Mathf.RoundToInt(System.Convert.ToSingle(raw) * sizeRef);
            }
            return System.Convert.ToInt32(raw);
        }
    }
}
