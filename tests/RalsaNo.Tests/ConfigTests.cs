using System;
using System.IO;
using Infrastructure;
using RalsaNo;
using RalsaNo.State;
using Xunit;

namespace RalsaNo.Tests
{
    /// <summary>
    /// Reads a small data set through GameConfig, ConfigManager and TypesManager the way the game
    /// does. The files go into a folder of their own under the Resources folder, so they do not
    /// clash with other data sets; GameConfig and TypesManager are global, hence the collection.
    /// </summary>
    [Collection("GameConfig")]
    public class ConfigTests
    {
        private const string DataPath = "ConfigTests/Data";

        private static void WriteDataSet()
        {
            string root = Path.Combine(AppContext.BaseDirectory, "Resources", "ConfigTests", "Data");
            Directory.CreateDirectory(Path.Combine(root, "hard"));
            File.WriteAllText(Path.Combine(root, "Config.json"), @"{
                // comments and trailing commas are allowed
                ""config"": {
                    ""economy"": { ""economyticktime"": 60, ""sellprice"": 0.5, },
                    ""loot"": { ""spread"": [0.5, 1] },
                    ""gamestart"": { ""biome"": ""test-biome"", ""gamemodes"": [] },
                },
            }");
            File.WriteAllText(Path.Combine(root, "hard", "Config.json"),
                @"{ ""config"": { ""economy"": { ""economyticktime"": 30 } } }");
            File.WriteAllText(Path.Combine(root, "Terrains.json"), @"{ ""terrains"": {
                ""ground"": { ""texture"": ""ground-tex"", ""minimap-texture"": ""ground-mini"", ""variations"": [2, 3] },
                ""broken"": { ""minimap-texture"": ""no-texture-given"" }
            } }");
            File.WriteAllText(Path.Combine(root, "MapObjects.json"), @"{ ""mapobjects"": {
                ""beacon"": { ""size"": [1, 1], ""iscity"": false, ""prefab"": ""Beacon"", ""prefabposition"": [0, 2, 0] }
            } }");
            File.WriteAllText(Path.Combine(root, "Texts.json"),
                @"{ ""terrains"": { ""ground"": { ""name"": ""Ground"" } }, ""hud"": { ""daytime"": ""Day {0}"" } }");
        }

        private static void LoadConfig(params string[] modes)
        {
            WriteDataSet();
            var paths = new string[modes.Length + 1];
            paths[0] = DataPath;
            for (int i = 0; i < modes.Length; i++)
            {
                // As GameConfig.SetGameModes builds mode paths, with the platform separator.
                paths[i + 1] = $"{DataPath}{Path.DirectorySeparatorChar}{modes[i]}";
            }
            GameConfig.ResetConfig(paths);
        }

        [Fact]
        public void ValuesAreReadByDottedPath()
        {
            LoadConfig();

            Assert.Equal(60f, GameConfig.CycleTimeInSeconds);
            Assert.Equal(0.5f, GameConfig.Config.GetValue<float>("config.economy.sellprice"));
            RangeValue spread = GameConfig.Config.GetChild("config.loot").GetValue<RangeValue>("spread");
            Assert.Equal(0.5f, spread.min);
            Assert.Equal(1f, spread.max);
            Assert.Equal("config.gamestart", GameConfig.Config.GetChild("config.gamestart").ConfigPath);
            Assert.Empty(GameConfig.Config.GetChild("config.gamestart").ParseSet("gamemodes"));
            Assert.Equal(7, GameConfig.Config.GetValueOrDefault("config.seed", 7));
        }

        [Fact]
        public void GameModeFolderOverridesBaseValue()
        {
            LoadConfig("hard");

            Assert.Equal(30, GameConfig.Config.GetValue<int>("config.economy.economyticktime"));
            // Values the mode file does not mention stay as the base file has them.
            Assert.Equal(0.5f, GameConfig.Config.GetValue<float>("config.economy.sellprice"));
        }

        [Fact]
        public void MissingRequiredValueThrows()
        {
            LoadConfig();

            Assert.Throws<LoggedException>(() => GameConfig.Config.GetValue<float>("config.economy.buyprice"));
            Assert.Throws<LoggedException>(() => GameConfig.Config.GetChild("config.nothing"));
            Assert.Null(GameConfig.Config.GetChild("config.nothing", false));
        }

        [Fact]
        public void TypesAreCreatedFromTheirSectionAndFoundByKey()
        {
            LoadConfig();
            // As NewGameStarter does, the start config is read before the types are built.
            Assert.Equal("test-biome", GameConfig.Config.GetChild("config.gamestart").GetValue<string>("biome"));
            var typesManager = new TypesManager(new TypeIdsManager(new TypeIdsManagerState()));
            TypesManager.SetInstance(typesManager);

            TerrainType ground = typesManager.GetByKey<TerrainType>("ground");
            Assert.Equal("ground-tex", ground.TextureName);
            Assert.Equal(new GridPosition(2, 3), ground.TextureVariations);
            Assert.Equal(24, ground.TilesPerTexture);
            Assert.Equal("Ground", ground.Name);
            Assert.Same(ground, typesManager.GetById<TerrainType>(ground.Id));
            Assert.Equal("Day 3", TextUtils.GetText("hud.daytime", 3));

            // "broken" lacks its required texture, so it fails to load and is left out.
            Assert.Null(TypesManager.GetByKeyWithNull<TerrainType>("broken"));
            Assert.Single(typesManager.GetAllEntities<TerrainType>());
            Assert.Throws<LoggedException>(() => typesManager.GetByKey<TerrainType>("broken"));

            // Without a display, the prefab and its position come from the type's own settings.
            MapObjectType beacon = typesManager.GetByKey<MapObjectType>("beacon");
            Assert.Equal("Beacon", beacon.PrefabName);
            Assert.Equal(new UnityEngine.Vector3(0f, 2f, 0f), beacon.PrefabPosition);
        }
    }
}
