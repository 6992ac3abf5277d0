using System;
using RalsaNo;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Grid and map geometry: bounds, distances, rectangles of tiles, rotations.
    /// Rotations are quarter turns 0-3 (0, 90, 180, 270 degrees about the vertical axis); rotation
    /// r faces the side direction r of MapSearcher (0 up = +y, 1 right = +x, ...).
    /// </summary>
    public static class MapUtils
    {
        /// <summary>
        /// Distance units: one straight step costs 100 (GetDistanceMultiplied values are compared
        /// with distance * 100).
        /// </summary>
        private const int StraightStepCost = 100;

        public static bool IsInBounds(int x, int y, int width, int height)
        {
            return x >= 0 && y >= 0 && x < width && y < height;
        }

        /// <summary>
        /// Whether (x, y) is a valid index of grid.
        /// </summary>
        public static bool IsInBounds(int x, int y, bool[,] grid)
        {
            return IsInBounds(x, y, grid.GetLength(0), grid.GetLength(1));
        }

        /// <summary>
        /// Whether pos lies in the rectangle from min to max (inclusive); min and max must be
        /// sorted, as GetRect gives them.
        /// </summary>
        public static bool IsInBoundsSorted(GridPosition min, GridPosition max, GridPosition pos)
        {
            return pos.x >= min.x && pos.y >= min.y && pos.x <= max.x && pos.y <= max.y;
        }

        /// <summary>
        /// The bottom-left and top-right corners of the rectangle spanned by two corner tiles given
        /// in any order.
        /// </summary>
        public static void GetRect(GridPosition a, GridPosition b, out GridPosition min, out GridPosition max)
        {
            min = new GridPosition(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
            max = new GridPosition(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        }

        /// <summary>
        /// Calls action(x, y) for every tile of the rectangle spanned by two corner tiles (in any
        /// order) that lies on the map.
        /// </summary>
        public static void IterateSquareGrid(MapInstance map, GridPosition a, GridPosition b, Action<int, int> action)
        {
            GetRect(a, b, out GridPosition min, out GridPosition max);
            for (int x = min.x; x <= max.x; x++)
            {
                for (int y = min.y; y <= max.y; y++)
                {
                    if (map.IsInBounds(x, y))
                    {
                        action(x, y);
                    }
                }
            }
        }

        /// <summary>
        /// Path-length distance between two tiles in units of 100 per straight step, when every
        /// step may be straight or diagonal and a diagonal step costs diagonalCost (141 for the
        /// true length).
        /// </summary>
        public static int GetDistanceMultiplied(GridPosition a, GridPosition b, int diagonalCost)
        {
            int dx = Math.Abs(a.x - b.x);
            int dy = Math.Abs(a.y - b.y);
            int diagonal = Math.Min(dx, dy);
            return diagonal * diagonalCost + (Math.Max(dx, dy) - diagonal) * StraightStepCost;
        }

        /// <summary>
        /// Straight-line distance between two tiles in units of 100 per tile, rounded.
        /// </summary>
        public static int GetDistanceMultiplied(GridPosition a, GridPosition b)
        {
            float dx = a.x - b.x;
            float dy = a.y - b.y;
            return Mathf.RoundToInt(Mathf.Sqrt(dx * dx + dy * dy) * StraightStepCost);
        }

        /// <summary>
        /// Number of steps from pos to (x, y): with diagonal steps allowed the larger of the two
        /// offsets, else their sum.
        /// </summary>
        public static int GetDistanceInSteps(GridPosition pos, int x, int y, bool allowDiagonal)
        {
            int dx = Math.Abs(pos.x - x);
            int dy = Math.Abs(pos.y - y);
            return allowDiagonal ? Math.Max(dx, dy) : dx + dy;
        }

        public static float GetDistanceSquared(WorldPosition a, WorldPosition b)
        {
            return a.GetDistanceSquared(b);
        }

        public static float GetDistanceSquared(float x1, float y1, float x2, float y2)
        {
            float dx = x1 - x2;
            float dy = y1 - y2;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Squared distance between two entities, from a's centre to the nearest point of b.
        /// </summary>
        public static float GetDistanceSquared(MapEntity a, MapEntity b)
        {
            return a.GetDistanceSquared(b);
        }

        /// <summary>
        /// Exact equality of both coordinates (no tolerance).
        /// </summary>
        public static bool ExactPositionsEqual(WorldPosition a, WorldPosition b)
        {
            return a.x == b.x && a.y == b.y;
        }

        /// <summary>
        /// The point of tile nearest to pos. With insideTile the point is kept a little inside the
        /// tile's edges, so that it maps back to the tile (a point exactly on the far edge would
        /// belong to the next tile).
        /// </summary>
        public static WorldPosition GetClosestWorldPosition(GridPosition tile, WorldPosition pos, bool insideTile)
        {
            float margin = insideTile ? 0.01f : 0f;
            return new WorldPosition(
                Mathf.Clamp(pos.x, tile.x + margin, tile.x + 1 - margin),
                Mathf.Clamp(pos.y, tile.y + margin, tile.y + 1 - margin));
        }

        /// <summary>
        /// Euler angles that turn an object at from to face to (heading about the vertical axis).
        /// </summary>
        public static Vector3 GetEulerBetweenPositions(WorldPosition from, WorldPosition to)
        {
            return new Vector3(0f, Utils.AngleFromVector((to - from).ToVector3()), 0f);
        }

        /// <summary>
        /// A random tile on the outer edge of a map of the given size.
        /// </summary>
        public static GridPosition GetRandomEdgeTile(GridPosition mapSize)
        {
            // Picks one of the four sides with odds by its length, then a tile along it.
            int perimeter = 2 * (mapSize.x + mapSize.y);
            int index = RandomGenerator.StaticInt(0, perimeter);
            if (index < mapSize.x)
            {
                return new GridPosition(index, 0);
            }
            index -= mapSize.x;
            if (index < mapSize.x)
            {
                return new GridPosition(index, mapSize.y - 1);
            }
            index -= mapSize.x;
            if (index < mapSize.y)
            {
                return new GridPosition(0, index);
            }
            index -= mapSize.y;
            return new GridPosition(mapSize.x - 1, index);
        }

        /// <summary>
        /// The one-tile step an object with the given rotation faces.
        /// </summary>
        public static GridPosition RotationToDirection(int rotation)
        {
            return MapSearcher.directionOffsets[rotation];
        }

        public static Vector3 RotationToEuler(int rotation)
        {
            return new Vector3(0f, rotation * 90f, 0f);
        }
    }
}
