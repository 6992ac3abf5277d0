/*
 * Sets up a fresh game. It picks and applies a seed, reads the start configuration and builds the
 * game state. It then initializes the systems with a callback that generates the city map and
 * stocks the command center. Finally it grants free buildings, shows the map and points the
 * camera. GenerateMap either generates a map from the biome's generator config or builds one from
 * saved map creation data and runs the generator with it.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;
using static RalsaNo.NewGameWindowScript;
using Random = UnityEngine.Random;

namespace RalsaNo
{
	public class NewGameStarter
	{
		public void StartNewGame(SystemsManager systemsManager, bool disableIronmanDefault = false)
		{
			// Seed precedence is the config value, then debug settings, then a random value; 0
			// means unset at every stage, so a configured 0 never fixes the seed.
			int seed = GameConfig.Config.GetValueOrDefault("config.seed", 0);
			if(seed == 0)
				seed = DebugSettings.Instance.seed;
			if(seed == 0)
				seed = Random.Range(int.MinValue, int.MaxValue);
			systemsManager.currentLaunchSeed = seed;
			Random.InitState(systemsManager.currentLaunchSeed);
			Debug.Log("Seed:" + seed);
			
			// Game modes are cleared before the start config is read and set to that config's
			// modes right after.
			GameConfig.SetGameModes(new string[] {});
			var gameStartConfig = new GameStartConfig(GameConfig.Config.GetChild("config." + (string.IsNullOrEmpty(systemsManager.startConfig) ? "gamestart" : systemsManager.startConfig)));
			GameConfig.SetGameModes(gameStartConfig.gameModes);
			var settings = NewGameWindowScript.CurrentNewGameData;
			// Without new-game window data, debug settings decide the tutorials, and disabled
			// tutorials are also marked finished. Missing settings also mean increasing
			// difficulty, a random city name from the pool and the default difficulty state.
			var tutsDisabled = settings == null ? DebugSettings.Instance.disableTutorial : !settings.tutorial;
			var gameState = new GameState {gameModes = gameStartConfig.gameModes.ToArray(), tutorialsDisabled = tutsDisabled, tutorialFinished = tutsDisabled};  
			gameState.increasingDifficulty = settings == null || settings.difficultyOverTime;
			gameState.cityName = settings == null ? TextUtils.GetRandomNameFromPool("city-names") : settings.cityName;
			gameState.difficultyManagerState = settings?.difficulty ?? DifficultyManager.CreateDefaultState();
			Debug.Log("Relaxed mode: " + !gameState.increasingDifficulty);
			if(disableIronmanDefault)
				gameState.difficultyManagerState.difficultySettings["ironman"] = "normal";
			gameState.seed = seed;
			GlobalSystemsManager.CreateNew(gameState);
			var commandCenterType = TypesManager.Instance.GetByKey<MapObjectType>(ConfigConstants.ObjectCommandCenter);
			// Set inside the initialization callback and read afterwards for the camera; if no
			// command center is found it stays null and the camera falls back to (0,0).
			MapObject commandCenterInstance = null;
			
			SaveGameSystem.ResetLastBuildNumber();
			systemsManager.InitializeSystems(gameState, () =>
			{
				var map= GenerateMap(gameStartConfig, systemsManager);
				commandCenterInstance = map.ObjectsManager.GetObjectsOfType(commandCenterType).FirstOrDefault();
				var commandCenterStorage = commandCenterInstance?.GetComponentsOfType<MapObjectComponentStorage>().FirstOrDefault();

				// Starting items go only into the first storage component of the first command
				// center; with no command center they are parsed but not added.
				var items = GameUtils.ParseInventory(gameStartConfig.startingItems);
				commandCenterStorage?.AddItems(items);
			});
			if(DebugSettings.Instance.debugStart)
			{
				systemsManager.debugTools.GiveAllItems();
				systemsManager.debugTools.DebugEquipment();
			}
			foreach(var b in gameStartConfig.freeBuildings)
				systemsManager.GlobalStorageSystem.AddFreeBuilding(TypesManager.GetByKeyWithNull<ConstructionType>(b.Key), b.Value);
			
			systemsManager.MapManager.DisplayMap(systemsManager.MapManager.CityMap);

			systemsManager.CameraScript.PositionCamera(commandCenterInstance?.CenterPosition ?? new WorldPosition(0,0));
			Resources.UnloadUnusedAssets();
		}

		protected MapInstance GenerateMap(GameStartConfig gameStartConfig, SystemsManager systemsManager)
		{
			var layers = new List<System.Type>();
			layers.Add(typeof(MapGenTerrainsFromIds));
			// Saved map data is loaded only when no creation data is already pending in the static
			// field, and that field is reset to null once a map has been built from it.
			if(SystemsManager.createData == null && !string.IsNullOrEmpty(gameStartConfig.savedMap))
			{
				SystemsManager.createData = MapCreationData.LoadFromFile(gameStartConfig.savedMap);
				Debug.LogFormat("Loading saved map: {0}", gameStartConfig.savedMap);
			}

			var biome = TypesManager.GetByKeyWithNull<BiomeType>(gameStartConfig.biome);
			// Creation data selects the purple-partial generator config instead of the biome's.
			// The map size is the df-map-size stat applied to 0, which for an additive stat is
			// just the sum of its modifiers.
			var mapGenConfig = GameConfig.Config.GetChild("mapgen."+(SystemsManager.createData != null ? "purple-partial" : biome.GenName));
			var mapSize = Mathf.RoundToInt(StatModifiersManager.Instance.ApplyModifiers(0, null, "df-map-size"));
			var generator = new TileBasedMapGenerator(mapGenConfig, mapSize, layers, TypesManager.Instance);
			if(SystemsManager.createData == null)
			{
				var genParams = MapGenParams.GenerateParams(0, systemsManager.MapManager.WorldDifficulty, biome);
				generator.SetData("dist-config", genParams);
				// When generating from scratch, the resulting map is read from the generator data
				// under the ~~mapresult~~ key.
				return (MapInstance)generator.GenerateMap().mapData["~~mapresult~~"];
			}
			// With saved data, the map is created first and handed to the generator under the same
			// key before the generator runs.
			var map = SystemsManager.createData.CreateCityMapFromData(systemsManager);
			generator.SetData("~~mapresult~~", map);
			generator.GenerateMap();
			SystemsManager.createData = null;
			
			return map;
		}

		public class GameStartConfig
		{
			public string savedMap;
			public string biome;
			public Dictionary<string, int> startingItems;
			public Dictionary<string, int> freeBuildings;
			public HashSet<string> gameModes;

			/// <summary>
			/// Only biome is read with GetValue; loadmap defaults to null, so no saved map is
			/// loaded unless one is configured.
			/// </summary>
			public GameStartConfig(ConfigEntity config)
			{
				savedMap = config.GetValueOrDefault<string>("loadmap", null);
				biome = config.GetValue<string>("biome");
				startingItems = ConfigUtils.ParseDictionary<int>(config, "inventory");
				freeBuildings = ConfigUtils.ParseDictionary<int>(config, "freebuildings");
				gameModes = ConfigUtils.ParseSet(config, "gamemodes");
			}
		}
	}
}
