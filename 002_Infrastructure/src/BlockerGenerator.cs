using System;
using System.Collections.Generic;
using System.Linq;

namespace Infrastructure
{
    /// <summary>
    /// Lays out decorative blocker objects over the tiles of one terrain (the blocker terrain)
    /// in four size classes: small (one tile), medium (2x2), large (3x3) and border pieces
    /// (several on one tile). Large objects are scattered first, with medium and small ones
    /// around them; then medium ones with small ones around them; then clusters of medium and of
    /// small ones; last, every free blocker tile on the edge of the area gets border pieces. No
    /// two objects but border pieces share a tile, and tiles marked -1 in the input (already
    /// taken) are never used.
    /// </summary>
    public class BlockerGenerator
    {
        public const int SizeSmall = 0;
        public const int SizeMedium = 1;
        public const int SizeLarge = 2;
        public const int SizeBorder = 3;

        /// <summary>
        /// Footprint side in tiles of each size class.
        /// </summary>
        protected static readonly int[] footprintSides = { 1, 2, 3, 1 };

        /// <summary>
        /// One placed object: its size class and its rotation (0 to 3).
        /// </summary>
        public struct Blocker
        {
            public int obj;
            public int rotation;
        }

        public class BlockerDistributionData
        {
            public CenterDistributionGenerator.CenterDistributionData largeDistributionData;
            public SurroundingDistributionData mediumDistributionAroundLarge;
            public SurroundingDistributionData smallDistributionAroundLarge;
            public CenterDistributionGenerator.CenterDistributionData mediumDistributionData;
            public SurroundingDistributionData smallDistributionAroundMedium;
            public ClusterDistributionData mediumClusterData;
            public ClusterDistributionData smallClusterData;
            /// <summary>
            /// Border pieces on each edge tile of the area: at least min, at most max.
            /// </summary>
            public int minSmallPerTileOnBorder;
            public int maxSmallPertileAroundBorder;
        }

        /// <summary>
        /// Objects placed around a bigger one: "min" to "max" of them (config), each within
        /// "distance" tiles of the bigger one's footprint.
        /// </summary>
        public class SurroundingDistributionData
        {
            public int minCount;
            public int maxCount;
            public int distance;

            public SurroundingDistributionData(ConfigEntity config)
            {
                minCount = config.GetValue<int>("min");
                maxCount = config.GetValue<int>("max");
                distance = config.GetValueOrDefault<int>("distance", 1);
            }
        }

        /// <summary>
        /// Groups of objects: "density" groups per free blocker tile, each of "min" to "max"
        /// objects within "radius" tiles of the group's centre (config).
        /// </summary>
        public class ClusterDistributionData
        {
            public float density;
            public int minCount;
            public int maxCount;
            public int radius;

            public ClusterDistributionData(ConfigEntity config)
            {
                density = config.GetValue<float>("density");
                minCount = config.GetValue<int>("min");
                maxCount = config.GetValue<int>("max");
                radius = config.GetValue<int>("radius");
            }
        }

        protected int width;
        protected int height;
        protected int[,] map;
        protected int blockerTerrainId;
        protected BlockerDistributionData data;
        protected bool[,] free;
        protected RandomGenerator random = new RandomGenerator();
        protected List<KeyValuePair<WorldPosition, Blocker>> blockers;

        /// <summary>
        /// The map holds a terrain id per tile, or -1 for a tile that is already taken.
        /// </summary>
        public BlockerGenerator(int[,] map, int blockerTerrainId, BlockerDistributionData data)
        {
            this.map = map;
            this.width = map.GetLength(0);
            this.height = map.GetLength(1);
            this.blockerTerrainId = blockerTerrainId;
            this.data = data;
        }

        /// <summary>
        /// The objects laid out, by centre position.
        /// </summary>
        public List<KeyValuePair<WorldPosition, Blocker>> GetBlockers()
        {
            blockers = new List<KeyValuePair<WorldPosition, Blocker>>();
            free = new bool[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    free[x, y] = map[x, y] == blockerTerrainId;
                }
            }

            foreach (var large in Distribute(SizeLarge, data.largeDistributionData))
            {
                Surround(large, SizeLarge, SizeMedium, data.mediumDistributionAroundLarge);
                Surround(large, SizeLarge, SizeSmall, data.smallDistributionAroundLarge);
            }
            foreach (var medium in Distribute(SizeMedium, data.mediumDistributionData))
            {
                Surround(medium, SizeMedium, SizeSmall, data.smallDistributionAroundMedium);
            }
            Cluster(SizeMedium, data.mediumClusterData);
            Cluster(SizeSmall, data.smallClusterData);
            AddBorderPieces();
            return blockers;
        }

        /// <summary>
        /// Scatters objects of the size class with the centre distribution; returns the bottom-left
        /// tiles of those placed.
        /// </summary>
        protected List<GridPosition> Distribute(int sizeClass, CenterDistributionGenerator.CenterDistributionData distributionData)
        {
            var possible = new HashSet<GridPosition>(GetFittingPositions(sizeClass, 0, 0, width - 1, height - 1));
            var territory = new HashSet<GridPosition>(AllFreeTiles());
            var placed = new List<GridPosition>();
            new CenterDistributionGenerator(new GridPosition(width, height), distributionData).Generate(possible, territory, botLeft =>
            {
                if (!Fits(sizeClass, botLeft))
                    return;
                Place(sizeClass, botLeft);
                placed.Add(botLeft);
                possible.RemoveWhere(x => !Fits(sizeClass, x));
            });
            return placed;
        }

        /// <summary>
        /// Places objects of the size class next to the footprint of a placed object.
        /// </summary>
        protected void Surround(GridPosition parent, int parentClass, int sizeClass, SurroundingDistributionData surroundData)
        {
            int side = footprintSides[sizeClass];
            int parentSide = footprintSides[parentClass];
            int count = random.RangeInt(surroundData.minCount, surroundData.maxCount + 1);
            var candidates = GetFittingPositions(sizeClass,
                parent.x - surroundData.distance - side + 1, parent.y - surroundData.distance - side + 1,
                parent.x + parentSide - 1 + surroundData.distance, parent.y + parentSide - 1 + surroundData.distance);
            PlaceRandomly(sizeClass, candidates, count);
        }

        /// <summary>
        /// Groups of objects of the size class around random free tiles.
        /// </summary>
        protected void Cluster(int sizeClass, ClusterDistributionData clusterData)
        {
            var freeTiles = AllFreeTiles();
            int clusters = (int)Math.Round(clusterData.density * freeTiles.Count);
            for (int i = 0; i < clusters && freeTiles.Count > 0; i++)
            {
                var center = freeTiles[random.RangeInt(0, freeTiles.Count)];
                int count = random.RangeInt(clusterData.minCount, clusterData.maxCount + 1);
                var candidates = GetFittingPositions(sizeClass,
                    center.x - clusterData.radius, center.y - clusterData.radius,
                    center.x + clusterData.radius, center.y + clusterData.radius);
                PlaceRandomly(sizeClass, candidates, count);
                freeTiles = freeTiles.Where(x => free[x.x, x.y]).ToList();
            }
        }

        /// <summary>
        /// Border pieces at random spots of every free blocker tile that has a side on another
        /// terrain or on a taken tile.
        /// </summary>
        protected void AddBorderPieces()
        {
            foreach (var tile in AllFreeTiles())
            {
                if (!IsEdgeTile(tile))
                    continue;
                int count = random.RangeInt(data.minSmallPerTileOnBorder, data.maxSmallPertileAroundBorder + 1);
                for (int i = 0; i < count; i++)
                {
                    var position = new WorldPosition(tile.x + random.RangeInt(1, 10) / 10f, tile.y + random.RangeInt(1, 10) / 10f);
                    Add(position, SizeBorder);
                }
            }
        }

        protected bool IsEdgeTile(GridPosition tile)
        {
            foreach (var offset in new[] { new GridPosition(0, 1), new GridPosition(1, 0), new GridPosition(0, -1), new GridPosition(-1, 0) })
            {
                int x = tile.x + offset.x;
                int y = tile.y + offset.y;
                if (x >= 0 && y >= 0 && x < width && y < height && map[x, y] != blockerTerrainId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Places up to count objects at random fitting positions among the candidates.
        /// </summary>
        protected void PlaceRandomly(int sizeClass, List<GridPosition> candidates, int count)
        {
            for (int placed = 0; placed < count && candidates.Count > 0;)
            {
                int index = random.RangeInt(0, candidates.Count);
                var botLeft = candidates[index];
                candidates.RemoveAt(index);
                if (Fits(sizeClass, botLeft))
                {
                    Place(sizeClass, botLeft);
                    placed++;
                }
            }
        }

        /// <summary>
        /// Bottom-left tiles within the given bounds (clamped to the map) where an object of the
        /// size class fits on free tiles.
        /// </summary>
        protected List<GridPosition> GetFittingPositions(int sizeClass, int minX, int minY, int maxX, int maxY)
        {
            var result = new List<GridPosition>();
            for (int x = Math.Max(0, minX); x <= Math.Min(width - 1, maxX); x++)
            {
                for (int y = Math.Max(0, minY); y <= Math.Min(height - 1, maxY); y++)
                {
                    var pos = new GridPosition(x, y);
                    if (Fits(sizeClass, pos))
                        result.Add(pos);
                }
            }
            return result;
        }

        protected bool Fits(int sizeClass, GridPosition botLeft)
        {
            int side = footprintSides[sizeClass];
            if (botLeft.x < 0 || botLeft.y < 0 || botLeft.x + side > width || botLeft.y + side > height)
                return false;
            for (int x = botLeft.x; x < botLeft.x + side; x++)
            {
                for (int y = botLeft.y; y < botLeft.y + side; y++)
                {
                    if (!free[x, y])
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Takes the footprint's tiles and adds the object at the footprint's centre.
        /// </summary>
        protected void Place(int sizeClass, GridPosition botLeft)
        {
            int side = footprintSides[sizeClass];
            for (int x = botLeft.x; x < botLeft.x + side; x++)
            {
                for (int y = botLeft.y; y < botLeft.y + side; y++)
                {
                    free[x, y] = false;
                }
            }
            Add(new WorldPosition(botLeft.x + side / 2f, botLeft.y + side / 2f), sizeClass);
        }

        protected void Add(WorldPosition center, int sizeClass)
        {
            blockers.Add(new KeyValuePair<WorldPosition, Blocker>(center, new Blocker { obj = sizeClass, rotation = random.RangeInt(0, 4) }));
        }

        protected List<GridPosition> AllFreeTiles()
        {
            var result = new List<GridPosition>();
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (free[x, y])
                        result.Add(new GridPosition(x, y));
                }
            }
            return result;
        }
    }
}
