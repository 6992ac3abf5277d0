using System;
using System.Collections.Generic;

namespace Infrastructure
{
    /// <summary>
    /// Buckets objects that cover a rectangle of tiles (map objects) into square cells of the
    /// map; an object is put in every cell its rectangle overlaps, so range lookups only look at
    /// nearby cells. Objects are expected not to move while added.
    /// </summary>
    public class RectGridSpacePartitionManager<T> where T : IHasRect
    {
        protected int cellSize;
        protected HashSet<T>[,] cells;

        public RectGridSpacePartitionManager(GridPosition mapSize, int cellSize)
        {
            this.cellSize = cellSize;
            cells = new HashSet<T>[(mapSize.x + cellSize - 1) / cellSize, (mapSize.y + cellSize - 1) / cellSize];
            for (int x = 0; x < cells.GetLength(0); x++)
            {
                for (int y = 0; y < cells.GetLength(1); y++)
                {
                    cells[x, y] = new HashSet<T>();
                }
            }
        }

        public void AddObject(T obj)
        {
            IterateCells(obj.BotLeft, obj.TopRight, cell => cell.Add(obj));
        }

        public void RemoveObject(T obj)
        {
            IterateCells(obj.BotLeft, obj.TopRight, cell => cell.Remove(obj));
        }

        /// <summary>
        /// A new list of the objects whose rectangle (from the corner of BotLeft to the far corner
        /// of TopRight) comes within range of center, each listed once.
        /// </summary>
        public List<T> GetObjectsInRange(WorldPosition center, float range)
        {
            var found = new HashSet<T>();
            var result = new List<T>();
            float rangeSquared = range * range;
            var min = new WorldPosition(center.x - range, center.y - range).ToGridPosition();
            var max = new WorldPosition(center.x + range, center.y + range).ToGridPosition();
            IterateCells(min, max, cell =>
            {
                foreach (var obj in cell)
                {
                    if (found.Contains(obj))
                        continue;
                    var closest = new WorldPosition(
                        Math.Clamp(center.x, obj.BotLeft.x, obj.TopRight.x + 1),
                        Math.Clamp(center.y, obj.BotLeft.y, obj.TopRight.y + 1));
                    if (center.GetDistanceSquared(closest) <= rangeSquared)
                    {
                        found.Add(obj);
                        result.Add(obj);
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// Calls the action for each cell overlapping the tiles from botLeft to topRight, clamped
        /// to the map.
        /// </summary>
        protected void IterateCells(GridPosition botLeft, GridPosition topRight, Action<HashSet<T>> action)
        {
            int minX = Math.Clamp(FloorDiv(botLeft.x, cellSize), 0, cells.GetLength(0) - 1);
            int minY = Math.Clamp(FloorDiv(botLeft.y, cellSize), 0, cells.GetLength(1) - 1);
            int maxX = Math.Clamp(FloorDiv(topRight.x, cellSize), 0, cells.GetLength(0) - 1);
            int maxY = Math.Clamp(FloorDiv(topRight.y, cellSize), 0, cells.GetLength(1) - 1);
            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    action(cells[x, y]);
                }
            }
        }

        private static int FloorDiv(int value, int divisor)
        {
            return value >= 0 ? value / divisor : -((-value + divisor - 1) / divisor);
        }
    }
}
