using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace Infrastructure
{
    /// <summary>
    /// Map generation step that splits the map into Voronoi islands. Island seeds are scattered
    /// one per square of "island-size" tiles, with the city island seeded at the map centre;
    /// every tile belongs to its nearest seed, and tiles within half of "border-width" of the line
    /// between two islands become border. Passages "passage-width" wide are then cut through the
    /// borders: enough for every island to be reachable from the city island, plus each other
    /// pair of neighbouring islands with "extra-passage-chance". Tiles within "city-radius" of the
    /// centre, and the tiles under TileBasedMapGenerator.CityPositionsName if that data exists,
    /// always belong to the city island.
    /// Writes an int[,] of generator terrain ids under "result" ("terrain" for island tiles,
    /// "edgeterrain" for borders) and, if "islandsmap" is given, the IslandsMap.State under that
    /// name. With "randomgen" it draws from the RandomGenerator stored under that data name.
    /// </summary>
    public class TileMapGenVoronoiIslandsMap : TileMapGenStep
    {
        /// <summary>
        /// When set, the islands map is read from this file instead of being generated (a quick
        /// start for testing); a missing file, or one for another map size, is generated and
        /// written there.
        /// </summary>
        public static string islandsMapFileName = null;

        protected RandomGenerator random;
        protected string resultName;
        protected string islandsMapName;
        protected string terrain;
        protected string edgeTerrain;
        protected int islandSize;
        protected float borderWidth;
        protected float passageWidth;
        protected float extraPassageChance;
        protected float cityRadius;

        public TileMapGenVoronoiIslandsMap(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config)
        {
            random = config.HasChild("randomgen") ? gen.GetData<RandomGenerator>(config.GetValue<string>("randomgen")) : new RandomGenerator();
            resultName = config.GetValue<string>("result");
            islandsMapName = config.GetValueOrDefault<string>("islandsmap");
            terrain = config.GetValue<string>("terrain");
            edgeTerrain = config.GetValue<string>("edgeterrain");
            islandSize = Math.Max(1, config.GetIntAbsOrRel("island-size", gen.sizeRef));
            borderWidth = config.GetValueOrDefault<float>("border-width", 3f);
            passageWidth = config.GetValueOrDefault<float>("passage-width", 3f);
            extraPassageChance = config.GetValueOrDefault<float>("extra-passage-chance", 0f);
            cityRadius = config.GetIntAbsOrRel("city-radius", gen.sizeRef, 0);
        }

        public override void PerformStep()
        {
            IslandsMap.State state = null;
            if (islandsMapFileName != null && File.Exists(islandsMapFileName))
            {
                state = LoadCached(islandsMapFileName);
                if (state.tileIslands.GetLength(0) != gen.size.x || state.tileIslands.GetLength(1) != gen.size.y)
                {
                    state = null;
                }
            }
            if (state == null)
            {
                state = GenerateIslands();
                if (islandsMapFileName != null)
                {
                    SaveCached(islandsMapFileName, state);
                }
            }

            var terrainId = GetTerrainMapper().GetId(terrain);
            var edgeTerrainId = GetTerrainMapper().GetId(edgeTerrain);
            var terrainIds = new int[gen.size.x, gen.size.y];
            for (int x = 0; x < gen.size.x; x++)
            {
                for (int y = 0; y < gen.size.y; y++)
                {
                    terrainIds[x, y] = state.tileIslands[x, y] == 0 ? edgeTerrainId : terrainId;
                }
            }

            gen.SetData(resultName, terrainIds);
            if (islandsMapName != null)
            {
                gen.SetData(islandsMapName, state);
            }
        }

        protected IslandsMap.State GenerateIslands()
        {
            int width = gen.size.x;
            int height = gen.size.y;
            var seeds = PlaceSeeds(width, height);
            var forced = GetForcedCityTiles(width, height, seeds[0]);

            // Nearest seed of every tile, and for border tiles the seed across the border.
            var nearest = new int[width, height];
            var across = new int[width, height];
            var border = new bool[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    AssignTile(seeds, x + 0.5f, y + 0.5f, out nearest[x, y], out across[x, y], out float borderDistance);
                    border[x, y] = borderDistance < borderWidth / 2f && !forced[x, y];
                }
            }

            foreach (var pair in ChoosePassages(seeds, nearest, across, border, out var passagePoints))
            {
                CutPassage(seeds[pair.Key], seeds[pair.Value], passagePoints[pair], border);
            }

            var state = new IslandsMap.State
            {
                tileIslands = new int[width, height],
                islandConnectionPoints = new GridPosition[seeds.Count + 1],
            };
            for (int i = 0; i < seeds.Count; i++)
            {
                state.islandConnectionPoints[i + 1] = new GridPosition((int)seeds[i].x, (int)seeds[i].y);
            }
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    state.tileIslands[x, y] = forced[x, y] ? IslandsMap.CityIslandId : border[x, y] ? 0 : nearest[x, y] + 1;
                }
            }
            state.connectedIslands = FindConnections(state.tileIslands, seeds.Count + 1);
            return state;
        }

        /// <summary>
        /// Seed 0 is the map centre (the city island); the others lie one per square of the
        /// island size, placed at random in the middle half of the square, skipping those that
        /// would crowd the city.
        /// </summary>
        protected List<Seed> PlaceSeeds(int width, int height)
        {
            var center = new Seed(width / 2f, height / 2f);
            var seeds = new List<Seed> { center };
            // A neighbour seed at this distance puts the border just outside the city radius.
            float minCenterDistance = 2 * cityRadius + borderWidth + islandSize / 2f;
            int jitter = Math.Max(1, islandSize / 2);
            for (int cellX = 0; cellX * islandSize < width; cellX++)
            {
                for (int cellY = 0; cellY * islandSize < height; cellY++)
                {
                    var seed = new Seed(
                        Math.Min(width - 1, cellX * islandSize + islandSize / 4 + random.RangeInt(0, jitter)) + 0.5f,
                        Math.Min(height - 1, cellY * islandSize + islandSize / 4 + random.RangeInt(0, jitter)) + 0.5f);
                    if (seed.DistanceTo(center) >= minCenterDistance)
                    {
                        seeds.Add(seed);
                    }
                }
            }
            return seeds;
        }

        /// <summary>
        /// Tiles that must stay in the city island.
        /// </summary>
        protected bool[,] GetForcedCityTiles(int width, int height, Seed center)
        {
            var forced = new bool[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    forced[x, y] = new Seed(x + 0.5f, y + 0.5f).DistanceTo(center) <= cityRadius;
                }
            }
            if (gen.HasData(TileBasedMapGenerator.CityPositionsName))
            {
                foreach (var pos in gen.GetData<HashSet<GridPosition>>(TileBasedMapGenerator.CityPositionsName))
                {
                    if (pos.x >= 0 && pos.y >= 0 && pos.x < width && pos.y < height)
                    {
                        forced[pos.x, pos.y] = true;
                    }
                }
            }
            return forced;
        }

        /// <summary>
        /// The nearest seed of a point, and the seed whose border with it is closest, with the
        /// distance to that border (the perpendicular bisector of the two seeds).
        /// </summary>
        protected static void AssignTile(List<Seed> seeds, float px, float py, out int nearestSeed, out int acrossSeed, out float borderDistance)
        {
            var point = new Seed(px, py);
            nearestSeed = 0;
            float nearestDistanceSquared = float.MaxValue;
            for (int i = 0; i < seeds.Count; i++)
            {
                float distanceSquared = point.DistanceSquaredTo(seeds[i]);
                if (distanceSquared < nearestDistanceSquared)
                {
                    nearestDistanceSquared = distanceSquared;
                    nearestSeed = i;
                }
            }

            acrossSeed = -1;
            borderDistance = float.MaxValue;
            for (int i = 0; i < seeds.Count; i++)
            {
                if (i == nearestSeed)
                    continue;
                float distance = (point.DistanceSquaredTo(seeds[i]) - nearestDistanceSquared) / (2 * seeds[i].DistanceTo(seeds[nearestSeed]));
                if (distance < borderDistance)
                {
                    borderDistance = distance;
                    acrossSeed = i;
                }
            }
        }

        /// <summary>
        /// The pairs of neighbouring islands that get a passage: a random spanning tree from the
        /// city island, so that every island can be reached, and each remaining pair with the
        /// extra chance. Also gives, per neighbouring pair, the border tile nearest to the middle
        /// between the two seeds, where the passage is cut.
        /// </summary>
        protected List<KeyValuePair<int, int>> ChoosePassages(List<Seed> seeds, int[,] nearest, int[,] across, bool[,] border, out Dictionary<KeyValuePair<int, int>, GridPosition> passagePoints)
        {
            passagePoints = new Dictionary<KeyValuePair<int, int>, GridPosition>();
            var bestDistance = new Dictionary<KeyValuePair<int, int>, float>();
            for (int x = 0; x < border.GetLength(0); x++)
            {
                for (int y = 0; y < border.GetLength(1); y++)
                {
                    if (!border[x, y] || across[x, y] < 0)
                        continue;
                    var pair = OrderedPair(nearest[x, y], across[x, y]);
                    var middle = new Seed((seeds[pair.Key].x + seeds[pair.Value].x) / 2f, (seeds[pair.Key].y + seeds[pair.Value].y) / 2f);
                    float distance = new Seed(x + 0.5f, y + 0.5f).DistanceSquaredTo(middle);
                    if (!bestDistance.TryGetValue(pair, out float best) || distance < best)
                    {
                        bestDistance[pair] = distance;
                        passagePoints[pair] = new GridPosition(x, y);
                    }
                }
            }

            // Sorted so that the same random draws give the same map.
            var candidates = passagePoints.Keys.OrderBy(p => p.Key).ThenBy(p => p.Value).ToList();
            var chosen = new List<KeyValuePair<int, int>>();
            var reached = new HashSet<int> { 0 };
            while (true)
            {
                var crossing = candidates.Where(p => reached.Contains(p.Key) != reached.Contains(p.Value)).ToList();
                if (crossing.Count == 0)
                    break;
                var pick = crossing[random.RangeInt(0, crossing.Count)];
                chosen.Add(pick);
                candidates.Remove(pick);
                reached.Add(pick.Key);
                reached.Add(pick.Value);
            }
            foreach (var pair in candidates)
            {
                if (random.RangeInt(0, 1000) < extraPassageChance * 1000)
                {
                    chosen.Add(pair);
                }
            }
            return chosen;
        }

        /// <summary>
        /// Clears border tiles in a strip running from one seed's side to the other's through the
        /// passage point, wide enough to cross the whole border.
        /// </summary>
        protected void CutPassage(Seed from, Seed to, GridPosition point, bool[,] border)
        {
            float length = to.DistanceTo(from);
            float ux = (to.x - from.x) / length;
            float uy = (to.y - from.y) / length;
            float reach = borderWidth / 2f + 2f;
            for (float t = -reach; t <= reach; t += 0.5f)
            {
                for (float w = -passageWidth / 2f; w <= passageWidth / 2f; w += 0.5f)
                {
                    int x = (int)Math.Floor(point.x + 0.5f + t * ux - w * uy);
                    int y = (int)Math.Floor(point.y + 0.5f + t * uy + w * ux);
                    if (x >= 0 && y >= 0 && x < border.GetLength(0) && y < border.GetLength(1))
                    {
                        border[x, y] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Per island id, the islands whose tiles touch its tiles side by side.
        /// </summary>
        protected static int[][] FindConnections(int[,] tileIslands, int islandCount)
        {
            var connections = new HashSet<int>[islandCount];
            for (int i = 0; i < islandCount; i++)
            {
                connections[i] = new HashSet<int>();
            }
            for (int x = 0; x < tileIslands.GetLength(0); x++)
            {
                for (int y = 0; y < tileIslands.GetLength(1); y++)
                {
                    int island = tileIslands[x, y];
                    if (island == 0)
                        continue;
                    if (x + 1 < tileIslands.GetLength(0))
                        Connect(connections, island, tileIslands[x + 1, y]);
                    if (y + 1 < tileIslands.GetLength(1))
                        Connect(connections, island, tileIslands[x, y + 1]);
                }
            }
            return connections.Select(x => x.OrderBy(id => id).ToArray()).ToArray();
        }

        private static void Connect(HashSet<int>[] connections, int a, int b)
        {
            if (b != 0 && a != b)
            {
                connections[a].Add(b);
                connections[b].Add(a);
            }
        }

        private static KeyValuePair<int, int> OrderedPair(int a, int b)
        {
            return a < b ? new KeyValuePair<int, int>(a, b) : new KeyValuePair<int, int>(b, a);
        }

        protected static IslandsMap.State LoadCached(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                return (IslandsMap.State)new BinaryFormatter().Deserialize(stream);
            }
        }

        protected static void SaveCached(string fileName, IslandsMap.State state)
        {
            using (var stream = File.Create(fileName))
            {
                new BinaryFormatter().Serialize(stream, state);
            }
        }

        /// <summary>
        /// A point in tile units (an island seed, or a tile centre).
        /// </summary>
        protected struct Seed
        {
            public float x;
            public float y;

            public Seed(float x, float y)
            {
                this.x = x;
                this.y = y;
            }

            public float DistanceSquaredTo(Seed other)
            {
                return (x - other.x) * (x - other.x) + (y - other.y) * (y - other.y);
            }

            public float DistanceTo(Seed other)
            {
                return (float)Math.Sqrt(DistanceSquaredTo(other));
            }
        }
    }
}
