using System;
using System.Collections.Generic;
using System.Linq;

namespace Infrastructure
{
    /// <summary>
    /// Picks scattered centre tiles: random tiles of the possible positions, no two closer than
    /// the minimum distance, as many as the density asks for over the territory (density times
    /// the number of territorial positions, rounded). Stops early when no candidate is left.
    /// </summary>
    public class CenterDistributionGenerator
    {
        /// <summary>
        /// Read from config: "density" (centres per territorial tile) and "min-distance" (the
        /// least distance between two centres, in tiles).
        /// </summary>
        public class CenterDistributionData
        {
            public float density;
            public int minDistance;

            public CenterDistributionData(ConfigEntity config)
            {
                density = config.GetValue<float>("density");
                minDistance = config.GetValue<int>("min-distance");
            }
        }

        protected GridPosition size;
        protected CenterDistributionData data;
        protected RandomGenerator random = new RandomGenerator();

        public CenterDistributionGenerator(GridPosition size, CenterDistributionData data)
        {
            this.size = size;
            this.data = data;
        }

        /// <summary>
        /// Returns the chosen centres, calling onCenterChosen for each as it is chosen. A
        /// candidate is checked against possiblePositions again when it comes up, so the callback
        /// may remove positions that the new centre rules out.
        /// </summary>
        public HashSet<GridPosition> Generate(HashSet<GridPosition> possiblePositions, HashSet<GridPosition> territorialPositions, Action<GridPosition> onCenterChosen)
        {
            var chosen = new HashSet<GridPosition>();
            int wanted = (int)Math.Round(data.density * territorialPositions.Count);
            // Tiles closer than the minimum distance to a chosen centre.
            var claimed = new bool[size.x, size.y];
            var candidates = possiblePositions.OrderBy(x => x).ToList();

            while (chosen.Count < wanted && candidates.Count > 0)
            {
                int index = random.RangeInt(0, candidates.Count);
                var candidate = candidates[index];
                candidates[index] = candidates[candidates.Count - 1];
                candidates.RemoveAt(candidates.Count - 1);

                if (!possiblePositions.Contains(candidate) || claimed[candidate.x, candidate.y])
                {
                    continue;
                }

                chosen.Add(candidate);
                Claim(candidate, claimed);
                onCenterChosen(candidate);
            }
            return chosen;
        }

        private void Claim(GridPosition center, bool[,] claimed)
        {
            int distance = data.minDistance;
            for (int x = Math.Max(0, center.x - distance + 1); x <= Math.Min(size.x - 1, center.x + distance - 1); x++)
            {
                for (int y = Math.Max(0, center.y - distance + 1); y <= Math.Min(size.y - 1, center.y + distance - 1); y++)
                {
                    int dx = x - center.x;
                    int dy = y - center.y;
                    if (dx * dx + dy * dy < distance * distance)
                    {
                        claimed[x, y] = true;
                    }
                }
            }
        }
    }
}
