using System.Collections.Generic;

namespace Infrastructure
{
    /// <summary>
    /// Dijkstra over a grid from several targets at once: for every tile, the distance to the
    /// nearest target and the next tile on a shortest path towards it. Moves go eight ways; a
    /// straight step costs 100 and a diagonal one 141 (the scale of MapUtils.GetDistanceMultiplied),
    /// and, as in JumpPointPathCalculator, a diagonal step needs both tiles beside it passable, so
    /// paths never cut a blocked corner. Blocked tiles are never entered; a target is a start even
    /// when blocked.
    /// </summary>
    public class DijkstraPathCalculator
    {
        public const int StraightCost = 100;
        public const int DiagonalCost = 141;

        private GridPosition size;
        private bool[,] blockedTiles;
        private int[,] distances;
        private GridPosition[,] parents;

        public DijkstraPathCalculator(GridPosition size, GridPosition[] targets, bool[,] blockedTiles)
        {
            this.size = size;
            this.blockedTiles = blockedTiles;
            this.distances = new int[size.x, size.y];
            this.parents = new GridPosition[size.x, size.y];
            Calculate(targets);
        }

        /// <summary>
        /// Distance to the nearest target, times 100; int.MaxValue where no target can be reached.
        /// </summary>
        public int GetDistanceMultiplied(int x, int y)
        {
            return distances[x, y];
        }

        /// <summary>
        /// The next tile towards the nearest target; null on a target and where no target can be
        /// reached.
        /// </summary>
        public GridPosition GetParent(int x, int y)
        {
            return parents[x, y];
        }

        private void Calculate(GridPosition[] targets)
        {
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    distances[x, y] = int.MaxValue;
                }
            }

            var closedNodes = new bool[size.x, size.y];
            var openNodes = new MinHeap<GridPosition, int>(size.x * size.y / 2);
            var inHeap = new bool[size.x, size.y];
            foreach (var target in targets)
            {
                if (!IsInBounds(target.x, target.y) || inHeap[target.x, target.y])
                    continue;
                distances[target.x, target.y] = 0;
                openNodes.Insert(target, 0);
                inHeap[target.x, target.y] = true;
            }

            while (openNodes.Count > 0)
            {
                var node = openNodes.ExtractMin().Key;
                closedNodes[node.x, node.y] = true;
                int nodeDistance = distances[node.x, node.y];

                for (int dx = -1; dx <= 1; dx++)
                {
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        if (dx == 0 && dy == 0)
                            continue;
                        int nx = node.x + dx;
                        int ny = node.y + dy;
                        if (!IsPassable(nx, ny) || closedNodes[nx, ny])
                            continue;
                        bool diagonal = dx != 0 && dy != 0;
                        if (diagonal && !(IsPassable(node.x, ny) && IsPassable(nx, node.y)))
                            continue;

                        int newDistance = nodeDistance + (diagonal ? DiagonalCost : StraightCost);
                        if (newDistance >= distances[nx, ny])
                            continue;

                        distances[nx, ny] = newDistance;
                        parents[nx, ny] = node;
                        if (inHeap[nx, ny])
                        {
                            openNodes.Update(new GridPosition(nx, ny), newDistance);
                        }
                        else
                        {
                            openNodes.Insert(new GridPosition(nx, ny), newDistance);
                            inHeap[nx, ny] = true;
                        }
                    }
                }
            }
        }

        private bool IsInBounds(int x, int y)
        {
            return x >= 0 && y >= 0 && x < size.x && y < size.y;
        }

        private bool IsPassable(int x, int y)
        {
            return IsInBounds(x, y) && !blockedTiles[x, y];
        }
    }
}
