using System;
using System.Collections.Generic;
using System.Linq;

namespace Infrastructure
{
    /// <summary>
    /// The map split into islands: walkable areas separated by impassable borders and joined to
    /// their neighbours through passages. Every tile holds an island id: 0 for border tiles that
    /// belong to no island, 1 for the island of the city at the map centre, 2 and up for the
    /// others. Distances between islands are counted in passages crossed.
    /// Built from a saved State, which TileMapGenVoronoiIslandsMap produces.
    /// </summary>
    public class IslandsMap
    {
        /// <summary>
        /// The island of the starting city.
        /// </summary>
        public const int CityIslandId = 1;

        /// <summary>
        /// Saved with the map.
        /// </summary>
        [Serializable]
        public class State
        {
            /// <summary>
            /// Island id of every tile, 0 where no island.
            /// </summary>
            public int[,] tileIslands;
            /// <summary>
            /// Per island id, the point the island was grown from; null for id 0 and for ids no
            /// point was made for.
            /// </summary>
            public GridPosition[] islandConnectionPoints;
            /// <summary>
            /// Per island id, the ids of the islands a walkable way leads into directly.
            /// </summary>
            public int[][] connectedIslands;
        }

        protected State state;
        protected List<GridPosition>[] islandTiles;
        protected Dictionary<int, int[]> distancesCache = new Dictionary<int, int[]>();

        /// <summary>
        /// The highest island id in use; ids run from 0 to this.
        /// </summary>
        public int HighestIslandId => state.islandConnectionPoints.Length - 1;

        /// <summary>
        /// Per island id, the point the island was grown from (null for id 0).
        /// </summary>
        public GridPosition[] islandConnectionPoints => state.islandConnectionPoints;

        public IslandsMap(State state)
        {
            this.state = state;
            islandTiles = new List<GridPosition>[HighestIslandId + 1];
            for (int i = 0; i < islandTiles.Length; i++)
            {
                islandTiles[i] = new List<GridPosition>();
            }
            for (int x = 0; x < state.tileIslands.GetLength(0); x++)
            {
                for (int y = 0; y < state.tileIslands.GetLength(1); y++)
                {
                    islandTiles[state.tileIslands[x, y]].Add(new GridPosition(x, y));
                }
            }
        }

        public int GetTileIsland(int x, int y)
        {
            return state.tileIslands[x, y];
        }

        /// <summary>
        /// The tiles of the island; an empty list for an island with no tiles left, null for an id
        /// out of range.
        /// </summary>
        public List<GridPosition> GetIslandTiles(int islandId)
        {
            if (islandId < 0 || islandId >= islandTiles.Length)
            {
                return null;
            }
            return islandTiles[islandId];
        }

        /// <summary>
        /// Per island id, how many passages lie between it and the given island (0 for the island
        /// itself); -1 for islands no way leads to, and 0 for id 0, the borders. The array is
        /// cached: don't change it.
        /// </summary>
        public int[] GetDistances(int fromIslandId)
        {
            if (distancesCache.TryGetValue(fromIslandId, out var cached))
            {
                return cached;
            }

            var distances = Enumerable.Repeat(-1, HighestIslandId + 1).ToArray();
            distances[0] = 0;
            distances[fromIslandId] = 0;
            var visited = new bool[HighestIslandId + 1];
            var queue = new Queue<int>();
            visited[fromIslandId] = true;
            queue.Enqueue(fromIslandId);
            while (queue.Count > 0)
            {
                int island = queue.Dequeue();
                foreach (int next in state.connectedIslands[island])
                {
                    if (!visited[next])
                    {
                        visited[next] = true;
                        distances[next] = distances[island] + 1;
                        queue.Enqueue(next);
                    }
                }
            }

            distancesCache[fromIslandId] = distances;
            return distances;
        }

        /// <summary>
        /// The islands (ids 2 and up: the city island is never among them) whose distance from the
        /// given island is between min and max, both inclusive, and that pass the filter;
        /// unreachable islands are never included.
        /// </summary>
        public List<int> GetIslandsInDistnace(int fromIslandId, int minDistance, int maxDistance, Func<int, bool> filter)
        {
            var distances = GetDistances(fromIslandId);
            return Enumerable.Range(CityIslandId + 1, HighestIslandId - CityIslandId)
                .Where(x => distances[x] >= 0 && distances[x] >= minDistance && distances[x] <= maxDistance && filter(x))
                .ToList();
        }
    }
}
