using System;
using System.Collections.Generic;

namespace Infrastructure
{
    /// <summary>
    /// What the map tools in Infrastructure need to know of a game map: its size in tiles.
    /// </summary>
    public interface IMapInstance
    {
        GridPosition Size { get; }
    }

    /// <summary>
    /// Searches over a map, as extension methods of IMapInstance.
    /// </summary>
    public static class MapInstanceExtensions
    {
        /// <summary>
        /// Tiles reachable from start in minDistance to maxDistance steps (both inclusive), in the
        /// order found; start itself is always taken, at distance 0. canStep(from, to) decides
        /// whether a step may be taken; without diagonals the search spreads four ways.
        /// </summary>
        public static List<GridPosition> GetConnectedNeighbors(this IMapInstance map, GridPosition start, int minDistance, int maxDistance, Func<GridPosition, GridPosition, bool> canStep, bool allowDiagonal = true)
        {
            return map.GetConnectedNeighbors(new[] { start }, minDistance, maxDistance, canStep, allowDiagonal);
        }

        /// <summary>
        /// The same, spreading from several start tiles at once; the distance is to the nearest of
        /// them.
        /// </summary>
        public static List<GridPosition> GetConnectedNeighbors(this IMapInstance map, IEnumerable<GridPosition> starts, int minDistance, int maxDistance, Func<GridPosition, GridPosition, bool> canStep, bool allowDiagonal = true)
        {
            return new MapSearcher(map.Size)
                .SetAllowDiagonal(allowDiagonal)
                .SetSearchDistance(minDistance, maxDistance)
                .SetStepFunc(canStep)
                .GetConnectedNeighbors(starts);
        }
    }
}
