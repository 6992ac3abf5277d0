using System;
using System.Collections.Generic;

namespace Infrastructure
{
    /// <summary>
    /// Buckets point-like objects into square cells of the map so that range and tile lookups
    /// only look at nearby cells. Each object sits in the cell of its grid position; when that
    /// changes, ObjectMoved must be called to move it. Positions outside the map count as the
    /// nearest edge cell.
    /// </summary>
    public class GridSpacePartitionManager<T> where T : IHasGridPosition, IHasWorldPosition
    {
        protected int cellSize;
        protected HashSet<T>[,] cells;
        protected Dictionary<T, GridPosition> objectCells = new Dictionary<T, GridPosition>();

        public GridSpacePartitionManager(GridPosition mapSize, int cellSize, IEnumerable<T> objects = null)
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
            if (objects != null)
            {
                foreach (var obj in objects)
                {
                    AddObject(obj);
                }
            }
        }

        public void AddObject(T obj)
        {
            var cell = GetCell(obj.GridPosition);
            objectCells[obj] = cell;
            cells[cell.x, cell.y].Add(obj);
        }

        public void RemoveObject(T obj)
        {
            if (objectCells.TryGetValue(obj, out var cell))
            {
                cells[cell.x, cell.y].Remove(obj);
                objectCells.Remove(obj);
            }
        }

        /// <summary>
        /// Moves the object to the cell of its current grid position; objects not added are
        /// ignored.
        /// </summary>
        public void ObjectMoved(T obj)
        {
            if (!objectCells.TryGetValue(obj, out var oldCell))
            {
                return;
            }
            var newCell = GetCell(obj.GridPosition);
            if (newCell != oldCell)
            {
                cells[oldCell.x, oldCell.y].Remove(obj);
                cells[newCell.x, newCell.y].Add(obj);
                objectCells[obj] = newCell;
            }
        }

        public IEnumerable<T> GetAllObjects()
        {
            return objectCells.Keys;
        }

        /// <summary>
        /// The objects standing on the tile.
        /// </summary>
        public List<T> GetObjectsInPos(GridPosition pos)
        {
            var result = new List<T>();
            var cell = GetCell(pos);
            foreach (var obj in cells[cell.x, cell.y])
            {
                if (obj.GridPosition == pos)
                {
                    result.Add(obj);
                }
            }
            return result;
        }

        /// <summary>
        /// The objects standing on any of the tiles.
        /// </summary>
        public List<T> GetObjectsInPositions(HashSet<GridPosition> positions)
        {
            var result = new List<T>();
            var visitedCells = new HashSet<GridPosition>();
            foreach (var pos in positions)
            {
                var cell = GetCell(pos);
                if (!visitedCells.Add(cell))
                {
                    continue;
                }
                foreach (var obj in cells[cell.x, cell.y])
                {
                    if (positions.Contains(obj.GridPosition))
                    {
                        result.Add(obj);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A new list of the objects whose world position is within range of center (inclusive)
        /// and that pass the filter, if one is given.
        /// </summary>
        public List<T> GetObjectsInRange(WorldPosition center, float range, Func<T, bool> filter = null)
        {
            var result = new List<T>();
            float rangeSquared = range * range;
            var minCell = GetCell(new WorldPosition(center.x - range, center.y - range).ToGridPosition());
            var maxCell = GetCell(new WorldPosition(center.x + range, center.y + range).ToGridPosition());
            for (int x = minCell.x; x <= maxCell.x; x++)
            {
                for (int y = minCell.y; y <= maxCell.y; y++)
                {
                    foreach (var obj in cells[x, y])
                    {
                        if (center.GetDistanceSquared(obj.WorldPosition) <= rangeSquared && (filter == null || filter(obj)))
                        {
                            result.Add(obj);
                        }
                    }
                }
            }
            return result;
        }

        protected GridPosition GetCell(GridPosition pos)
        {
            return new GridPosition(
                Math.Clamp(FloorDiv(pos.x, cellSize), 0, cells.GetLength(0) - 1),
                Math.Clamp(FloorDiv(pos.y, cellSize), 0, cells.GetLength(1) - 1));
        }

        private static int FloorDiv(int value, int divisor)
        {
            return value >= 0 ? value / divisor : -((-value + divisor - 1) / divisor);
        }
    }
}
