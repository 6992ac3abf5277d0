using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
    /// <summary>
    /// Map generation from configs made here and from the game's own, and the Dijkstra path
    /// calculator.
    /// </summary>
    public class MapGenTests
    {
        /// <summary>
        /// A config entity with the given children, as the config loader builds them (JSON numbers
        /// come as long or double).
        /// </summary>
        private static ConfigEntity Entity(string path, params (string key, object value)[] children)
        {
            var entity = new ConfigEntity(path.Substring(path.LastIndexOf('.') + 1), path);
            foreach (var child in children)
            {
                entity.SetChild(child.key, child.value);
            }
            return entity;
        }

        private static ConfigEntity IslandsStep(string path)
        {
            return Entity(path,
                ("class", "TileMapGenVoronoiIslandsMap"), ("result", "terrain-ids"), ("islandsmap", "islands"),
                ("terrain", "ground"), ("edgeterrain", "ground"),
                ("island-size", 8L), ("city-radius", 4L), ("extra-passage-chance", 0.5));
        }

        /// <summary>
        /// Runs the steps, reseeding first, and returns the generator with its data.
        /// </summary>
        private static TileBasedMapGenerator Generate(ConfigEntity steps, int seed, List<Type> layers, TypesManager typesManager)
        {
            UnityEngine.Random.InitState(seed);
            var generator = new TileBasedMapGenerator(Entity("mapgen.test", ("steps", steps)), 40, layers, typesManager);
            return generator.GenerateMap();
        }

        /// <summary>
        /// Only the infrastructure step: no game data needed. Every tile gets a terrain id the
        /// mapper knows, the map centre is on the city island, every walkable tile can be reached
        /// from it, and the same seed gives the same map.
        /// </summary>
        [Fact]
        public void IslandsStepCoversEveryTileAndRepeatsForTheSameSeed()
        {
            var steps = Entity("mapgen.test.steps", ("islands", IslandsStep("mapgen.test.steps.islands")));
            var layers = new List<Type> { typeof(MapGenTerrainsFromIds) };
            var first = Generate(steps, 11, layers, null);
            var second = Generate(steps, 11, layers, null);

            var terrainIds = first.GetData<int[,]>("terrain-ids");
            var known = first.Terrains.GetAllMappings().Select(x => x.Value).ToHashSet();
            Assert.Equal(40, terrainIds.GetLength(0));
            Assert.Equal(40, terrainIds.GetLength(1));
            Assert.All(terrainIds.Cast<int>(), id => Assert.Contains(id, known));
            Assert.Equal(terrainIds, second.GetData<int[,]>("terrain-ids"));

            var state = first.GetData<IslandsMap.State>("islands");
            Assert.Equal(state.tileIslands, second.GetData<IslandsMap.State>("islands").tileIslands);
            var islands = new IslandsMap(state);
            Assert.Equal(IslandsMap.CityIslandId, islands.GetTileIsland(20, 20));
            Assert.True(islands.HighestIslandId > 2);

            var blocked = new bool[40, 40];
            for (int x = 0; x < 40; x++)
                for (int y = 0; y < 40; y++)
                    blocked[x, y] = islands.GetTileIsland(x, y) == 0;
            var paths = new DijkstraPathCalculator(new GridPosition(40, 40), new[] { new GridPosition(20, 20) }, blocked);
            for (int x = 0; x < 40; x++)
                for (int y = 0; y < 40; y++)
                    Assert.True(blocked[x, y] || paths.GetDistanceMultiplied(x, y) != int.MaxValue, $"({x}, {y}) cut off");
            Assert.All(islands.GetDistances(IslandsMap.CityIslandId).Skip(1), d => Assert.True(d >= 0));
        }

        /// <summary>
        /// The whole chain of the game's own "islands" steps (MapGen.json), on a new game started
        /// through the host's GameScene: ground islands with rock borders, the starting city at
        /// the centre, and what the biome's data spawns: ore deposits, scrap piles, a ruins store,
        /// an enemy nest near the map edge (where its waves find spawn tiles) with its guard, and
        /// rocks on the borders.
        /// </summary>
        [Fact]
        public void NewGameMapHoldsCityResourcesRuinsNestAndBlockers()
        {
            var systems = GameSceneRun.StartGameScene();
            var map = systems.MapManager.CityMap;
            Func<string, List<MapObject>> objects = key => map.ObjectsManager.GetObjectsOfType(TypesManager.Instance.GetByKey<MapObjectType>(key)).ToList();

            for (int x = 0; x < map.Size.x; x++)
                for (int y = 0; y < map.Size.y; y++)
                    Assert.Equal(map.IslandsMap.GetTileIsland(x, y) == 0 ? "rock" : "ground", map.GetTerrainIntile(x, y).Key);

            var commandCenterType = TypesManager.Instance.GetByKey<MapObjectType>("commandcenter");
            var commandCenter = Assert.Single(objects("commandcenter"));
            var quadCenter = map.QuadManager.GetQuadCenter(NumericConstants.CityCenterQuad.x, NumericConstants.CityCenterQuad.y);
            Assert.Equal(new MapObjectPositionCalc(quadCenter, commandCenterType.Size, commandCenter.Rotation, true).center, commandCenter.CenterPosition);
            Assert.Equal(IslandsMap.CityIslandId, map.IslandsMap.GetTileIsland(commandCenter.BotLeft.x, commandCenter.BotLeft.y));

            Assert.Equal(2, objects("ore-deposit").Count);
            Assert.Equal(2, objects("scrap-pile").Count);
            Assert.Single(objects("ruins"));
            Assert.All(objects("ore-deposit").Concat(objects("scrap-pile")).Concat(objects("ruins")),
                obj => Assert.All(obj.Positions, pos => Assert.True(map.IslandsMap.GetTileIsland(pos.x, pos.y) > IslandsMap.CityIslandId)));

            var nest = Assert.Single(objects("enemy-nest"));
            Assert.All(nest.Positions, pos => Assert.True(Math.Min(pos.x, pos.y) <= 12, $"nest at {pos} far from the edge"));
            Assert.Contains(map.UnitsManager.Units, unit => unit.Type.Key == "raider"
                && Math.Max(Math.Abs(unit.GridPosition.x - nest.BotLeft.x), Math.Abs(unit.GridPosition.y - nest.BotLeft.y)) <= 6);

            var rocks = objects("rock");
            Assert.NotEmpty(rocks);
            Assert.All(rocks, rock => Assert.Equal(0, map.IslandsMap.GetTileIsland(rock.BotLeft.x, rock.BotLeft.y)));
        }

        [Fact]
        public void PathGoesAroundABlockedTile()
        {
            var blocked = new bool[5, 5];
            blocked[2, 2] = true;
            var paths = new DijkstraPathCalculator(new GridPosition(5, 5), new[] { new GridPosition(4, 2) }, blocked);

            // Straight would be 400; round the block without cutting its corners: a diagonal, two
            // straight steps and a diagonal.
            Assert.Equal(141 + 100 + 100 + 141, paths.GetDistanceMultiplied(0, 2));
            var route = new List<GridPosition>();
            for (var pos = new GridPosition(0, 2); pos != null; pos = paths.GetParent(pos.x, pos.y))
                route.Add(pos);
            Assert.Equal(new GridPosition(4, 2), route.Last());
            Assert.Equal(5, route.Count);
            Assert.DoesNotContain(new GridPosition(2, 2), route);
        }

        [Fact]
        public void NoPathWhenWalledIn()
        {
            var blocked = new bool[5, 5];
            foreach (var pos in new GridPosition(1, 1).GetNeighbors(1.5f, false))
                blocked[pos.x, pos.y] = true;
            var paths = new DijkstraPathCalculator(new GridPosition(5, 5), new[] { new GridPosition(4, 4) }, blocked);

            Assert.Equal(int.MaxValue, paths.GetDistanceMultiplied(1, 1));
            Assert.Null(paths.GetParent(1, 1));
            Assert.NotEqual(int.MaxValue, paths.GetDistanceMultiplied(3, 3));
        }
    }
}
