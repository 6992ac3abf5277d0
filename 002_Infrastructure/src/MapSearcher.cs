using System;
using System.Collections.Generic;

namespace Infrastructure
{
    /// <summary>
    /// Breadth-first searches over the tiles of a map of a given size, set up fluently:
    /// <c>new MapSearcher(size).SetAllowDiagonal(false).SetSearchDistance(1, 5).SetValidFunc(...)</c>.
    /// A search spreads from its start tiles one step at a time (four ways, or eight with
    /// diagonals), entering only valid tiles; the start tiles themselves are always taken, at
    /// distance 0. Distance is the number of steps. By default every tile is valid and the search
    /// distance is unlimited.
    /// </summary>
    public class MapSearcher
    {
        /// <summary>
        /// Direction indexes: the four sides clockwise from up (+y), then the four diagonals
        /// clockwise from up-right. A piece facing side i is turned i * 90 degrees.
        /// </summary>
        public const int Up = 0;
        public const int Right = 1;
        public const int Down = 2;
        public const int Left = 3;
        public const int UpRight = 4;
        public const int DownRight = 5;
        public const int DownLeft = 6;
        public const int UpLeft = 7;

        /// <summary>
        /// Offsets of the direction indexes above.
        /// </summary>
        public static readonly GridPosition[] directionOffsets =
        {
            new GridPosition(0, 1), new GridPosition(1, 0), new GridPosition(0, -1), new GridPosition(-1, 0),
            new GridPosition(1, 1), new GridPosition(1, -1), new GridPosition(-1, -1), new GridPosition(-1, 1),
        };

        /// <summary>
        /// The four sides (0 to 3) as a connection mask.
        /// </summary>
        public static readonly ConnectionDirections directDirections = new ConnectionDirections().Add(Up).Add(Right).Add(Down).Add(Left);
        /// <summary>
        /// The four diagonals (4 to 7) as a connection mask.
        /// </summary>
        public static readonly ConnectionDirections diagonalDirections = new ConnectionDirections().Add(UpRight).Add(DownRight).Add(DownLeft).Add(UpLeft);

        protected GridPosition size;
        protected bool allowDiagonal = true;
        protected int minDistance = 0;
        protected int maxDistance = int.MaxValue;
        protected Func<int, int, bool> isValid = (x, y) => true;
        /// <summary>
        /// Whether a step from the first tile into the second may be taken; when null, a step may
        /// go into any valid tile.
        /// </summary>
        protected Func<GridPosition, GridPosition, bool> canStep;

        public MapSearcher(GridPosition size)
        {
            this.size = size;
        }

        /// <summary>
        /// The direction index of a one-tile offset, or -1 if it is not a neighbour offset.
        /// </summary>
        public static int GridPositionToDirection(GridPosition offset)
        {
            for (int i = 0; i < directionOffsets.Length; i++)
            {
                if (directionOffsets[i] == offset)
                {
                    return i;
                }
            }
            return -1;
        }

        public MapSearcher SetAllowDiagonal(bool allowDiagonal)
        {
            this.allowDiagonal = allowDiagonal;
            return this;
        }

        /// <summary>
        /// Results are the tiles reached at min to max steps (both inclusive); the search never
        /// goes further than max.
        /// </summary>
        public MapSearcher SetSearchDistance(int minDistance, int maxDistance)
        {
            this.minDistance = minDistance;
            this.maxDistance = maxDistance;
            return this;
        }

        /// <summary>
        /// Only tiles for which the function returns true are entered.
        /// </summary>
        public MapSearcher SetValidFunc(Func<int, int, bool> isValid)
        {
            this.isValid = isValid;
            return this;
        }

        /// <summary>
        /// Decides each step by the tile it comes from and the tile it goes into, in place of
        /// the valid function.
        /// </summary>
        public MapSearcher SetStepFunc(Func<GridPosition, GridPosition, bool> canStep)
        {
            this.canStep = canStep;
            return this;
        }

        public List<GridPosition> GetConnectedNeighbors(GridPosition start)
        {
            return GetConnectedNeighbors(new[] { start });
        }

        /// <summary>
        /// Every tile reachable from the start tiles within the search distance, in the order
        /// found (nearest first), keeping only those at least the minimum distance away.
        /// </summary>
        public List<GridPosition> GetConnectedNeighbors(IEnumerable<GridPosition> starts)
        {
            var result = new List<GridPosition>();
            Search(starts, (pos, distance) =>
            {
                if (distance >= minDistance)
                {
                    result.Add(pos);
                }
                return false;
            });
            return result;
        }

        public HashSet<GridPosition> GetConnectedNeighborsHashSet(IEnumerable<GridPosition> starts)
        {
            return new HashSet<GridPosition>(GetConnectedNeighbors(starts));
        }

        /// <summary>
        /// Like GetConnectedNeighbors, keeping only results that pass the filter; the filter does
        /// not limit where the search spreads.
        /// </summary>
        public List<GridPosition> GetConnectedNeighborsWithFilter(IEnumerable<GridPosition> starts, Func<GridPosition, bool> filter)
        {
            var result = new List<GridPosition>();
            Search(starts, (pos, distance) =>
            {
                if (distance >= minDistance && filter(pos))
                {
                    result.Add(pos);
                }
                return false;
            });
            return result;
        }

        /// <summary>
        /// Calls the action for every result of GetConnectedNeighbors(start).
        /// </summary>
        public void IterateNeighbors(GridPosition start, Action<GridPosition> action)
        {
            foreach (var pos in GetConnectedNeighbors(start))
            {
                action(pos);
            }
        }

        /// <summary>
        /// The shortest route from start to the first tile that satisfies isEnd, both ends
        /// included; null if no such tile is reachable within the search distance.
        /// </summary>
        public List<GridPosition> GetBFSRoute(GridPosition start, Func<GridPosition, bool> isEnd)
        {
            var parents = new Dictionary<GridPosition, GridPosition>();
            GridPosition end = null;
            Search(new[] { start }, (pos, distance) =>
            {
                if (isEnd(pos))
                {
                    end = pos;
                    return true;
                }
                return false;
            }, parents);

            if (end == null)
            {
                return null;
            }

            var route = new List<GridPosition>();
            for (var pos = end; pos != null; pos = parents.GetValueOrDefault(pos))
            {
                route.Add(pos);
            }
            route.Reverse();
            return route;
        }

        /// <summary>
        /// The valid tile nearest to start (start itself if valid), searching outwards over every
        /// tile of the map whether valid or not; null if no tile is valid. The search distance is
        /// ignored.
        /// </summary>
        public GridPosition GetClosestValidNeighbor(GridPosition start)
        {
            var visited = new HashSet<GridPosition> { start };
            var queue = new Queue<GridPosition>();
            queue.Enqueue(start);
            while (queue.Count > 0)
            {
                var pos = queue.Dequeue();
                if (IsInBounds(pos) && isValid(pos.x, pos.y))
                {
                    return pos;
                }
                foreach (var next in GetSteps(pos))
                {
                    if (visited.Add(next))
                    {
                        queue.Enqueue(next);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Breadth-first walk calling visit(tile, distance) for each reached tile, nearest first,
        /// until visit returns true. Start tiles outside the map are skipped.
        /// </summary>
        protected void Search(IEnumerable<GridPosition> starts, Func<GridPosition, int, bool> visit, Dictionary<GridPosition, GridPosition> parents = null)
        {
            var distances = new Dictionary<GridPosition, int>();
            var queue = new Queue<GridPosition>();
            foreach (var start in starts)
            {
                if (IsInBounds(start) && !distances.ContainsKey(start))
                {
                    distances[start] = 0;
                    queue.Enqueue(start);
                }
            }

            while (queue.Count > 0)
            {
                var pos = queue.Dequeue();
                int distance = distances[pos];
                if (visit(pos, distance))
                {
                    return;
                }
                if (distance >= maxDistance)
                {
                    continue;
                }
                foreach (var next in GetSteps(pos))
                {
                    if (distances.ContainsKey(next) || !(canStep != null ? canStep(pos, next) : isValid(next.x, next.y)))
                    {
                        continue;
                    }
                    distances[next] = distance + 1;
                    if (parents != null)
                    {
                        parents[next] = pos;
                    }
                    queue.Enqueue(next);
                }
            }
        }

        /// <summary>
        /// The in-bounds neighbours of pos a single step can reach.
        /// </summary>
        protected IEnumerable<GridPosition> GetSteps(GridPosition pos)
        {
            int count = allowDiagonal ? 8 : 4;
            for (int i = 0; i < count; i++)
            {
                var next = pos + directionOffsets[i];
                if (IsInBounds(next))
                {
                    yield return next;
                }
            }
        }

        protected bool IsInBounds(GridPosition pos)
        {
            return pos.x >= 0 && pos.y >= 0 && pos.x < size.x && pos.y < size.y;
        }
    }
}
