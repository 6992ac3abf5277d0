/*
 * Builds a per-cell flow field over the map toward a fixed set of target cells, avoiding tiles
 * marked in one blocker map. The constructor and Recalc allocate fresh arrays. Calculate then
 * fetches the blocker map, checks its size, resets every cell and runs a DijkstraPathCalculator
 * seeded with the targets. Each cell stores that calculator's multiplied distance and an offset
 * toward its parent cell. GetDirection and GetDistance read those values back, returning null and
 * NaN outside the map.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class FlowField
    {
        protected GridPosition size;
        protected MapInstance map;
        protected int[,] distances;
        protected WorldPosition[,] directions;
        /// <summary>
        /// Copied to an array once in the constructor; Recalc reuses it, so different targets need
        /// a new FlowField.
        /// </summary>
        protected GridPosition[] targets;
        
        public int BlockedMapId { get; private set; }

        public FlowField(MapInstance map, int blockedMapId, IEnumerable<GridPosition> targets)
        {
            this.map = map;
            size = map.Size;
            BlockedMapId = blockedMapId;
            this.targets = targets.ToArray();
            Recalc();
        }
        
        public WorldPosition GetDirection(int x, int y)
        {
            if (!MapUtils.IsInBounds(x, y, size.x, size.y))
                return null;
            return directions[x, y];
        }
        
        public float GetDistance(int x, int y)
        {
            if(!MapUtils.IsInBounds(x, y, size.x, size.y))
                return float.NaN;
            // Stored distances are integers scaled by 100, so a stored 250 is returned as 2.5.
            return distances[x,y] / 100f;
        }

        public void Recalc()
        {
            // Recalc is the only path that repopulates the arrays; FlowFieldsManager calls it
            // after the field's blocker map changed.
            distances = new int[size.x, size.y];
            directions = new WorldPosition[size.x, size.y];
            Calculate();
        }

        protected void Calculate()
        {
            var blockedTiles = map.BlockedTilesManager.GetBlockerMap(BlockedMapId).blockedTiles;
            // The blocker array is indexed with the same x,y as the field, so its dimensions must
            // match the map size.
            if (blockedTiles.SizeX() != size.x || blockedTiles.SizeY() != size.y)
            {
                Debug.LogException(new LoggedException("Incorrect size of blocked: {0},{1} received instead of {2},{3}", blockedTiles.SizeX(), blockedTiles.SizeY(), size.x, size.y));
                return;
            }
            
            if (targets == null)
            {
                Debug.LogException(new LoggedException("Null targets received"));
                return;
            }
            
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    // Marks every cell unreached before the Dijkstra results overwrite it.
                    distances[x, y] = int.MaxValue;
                    directions[x, y] = null;
                }
            }

            var dijkstra = new DijkstraPathCalculator(size, targets, blockedTiles);
            CalculateDistances(dijkstra);
            CalculateDirections(dijkstra);
        }

        protected void CalculateDistances(DijkstraPathCalculator dijkstra)
        {
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    distances[x, y] = dijkstra.GetDistanceMultiplied(x, y);
                }
            }
        }

        protected void CalculateDirections(DijkstraPathCalculator dijkstra)
        {
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    var parent = dijkstra.GetParent(x, y);
                    // The direction is the offset from this cell to its Dijkstra parent, e.g. cell
                    // (3,4) with parent (4,5) gives (1,1); it is null where the calculator reports
                    // no parent.
                    directions[x, y] = (parent == null) ? null : new WorldPosition(parent.x - x, parent.y - y);
                }
            }
        }
    }
}
