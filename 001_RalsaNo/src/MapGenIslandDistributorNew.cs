/*
 * A map-generation step that gives each island a role (resource, enemies, empty or no tiles) and
 * then fills it with map objects and enemies. PerformStep first works out how many items of each
 * resource are wanted, then runs the phases in a fixed order: must-haves, per-resource minimums,
 * the remaining islands, item amounts per resource island, and finally spawning. The phases share
 * arrays indexed by island id plus per-resource dictionaries, and each phase reads what the
 * earlier ones wrote. Each island's distance from IslandsMap.CityIslandId decides which resources
 * it may host, which enemy tier it gets and how strongly it is weighted when extra items are
 * spread out.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
	/// <summary>
	/// Reads its random source and the map and params names from config, then works on the data
	/// that earlier generator steps stored under those names.
	/// </summary>
	public class MapGenIslandDistributorNew : TileMapGenStep
	{
		/// <summary>
		/// Used only to pick the processing order in DesignateRemainingIslands; tile picks and
		/// rotations go through other random sources.
		/// </summary>
		protected RandomGenerator random;
		protected string mapName;
		protected string paramsName;
		/// <summary>
		/// Indexed by island id; holds the distance from the city island and feeds range checks,
		/// enemy tiers and fill weights.
		/// </summary>
		protected int[] distances;
		/// <summary>
		/// Set once an island has a final role, so later designations skip it.
		/// </summary>
		protected bool[] designatedIslands;
		protected IslandType[] islandTypes;
		protected MapSpawnType[] islandResourceDesignations;
		protected int[] islandResourceCounts;
		/// <summary>
		/// Counts islands per resource, not items; one island may later hold up to
		/// MaxResourcesPerIsland items.
		/// </summary>
		protected Dictionary<MapSpawnType, int> islandCountPerResource;
		/// <summary>
		/// Total items wanted per resource, filled at the start of PerformStep.
		/// </summary>
		protected Dictionary<MapSpawnType, int> wantedResourceCounts;
		protected float destructSpawnChance;

		/// <summary>
		/// Caps items per island; it also sets the minimum island count per resource and the fill
		/// weights.
		/// </summary>
		protected const int MaxResourcesPerIsland = 3;

		public MapGenIslandDistributorNew(TileBasedMapGenerator gen, ConfigEntity config)
			: base(gen, config)
		{
			// When config names a shared generator it is taken from the generator's data,
			// otherwise a fresh one is made.
			random = config.HasChild("randomgen") ? gen.GetData<RandomGenerator>(config.GetValue<string>("randomgen")) : new RandomGenerator();
			mapName = config.GetValue<string>("mapname");
			paramsName = config.GetValue<string>("paramsname");
			destructSpawnChance = config.GetValue<float>("destruct-chance");
		}

		public override void PerformStep()
		{
			var mapInstance = gen.GetData<MapInstance>(mapName);
			var islandsMap = mapInstance.IslandsMap;
			// With no islands map nothing can be placed, so the whole step stops after logging.
			if (islandsMap == null)
			{
				Utils.LogException("Map instance doesn't have islands map, can't perform MapGenIslandSpreadByDistance");
				return;
			}
			distances = islandsMap.GetDistances(IslandsMap.CityIslandId);
			var genParams = gen.GetData<MapGenParams>(paramsName);

			// Get generated amounts per resource 
			wantedResourceCounts = new Dictionary<MapSpawnType, int>();
			foreach (var pair in genParams.resourceSpawnInstance.resourceLevels)
			{
				// Each resource level maps to a range through the config table; a random int from
				// that range is run through the "df-resources" modifiers, randomly rounded and
				// kept at 1 or more.
				var originalTable = ConfigUtils.ParseDictionarySpecificKey<string, RangeValue>(GameConfig.Config, "resources.levels." + pair.Key.Key);
				var def = new RangeDefintions<RangeValue>(GameConfig.Config.GetValue<ConfigEntity>("resources.levels." + pair.Key.Key), (obj, key) => originalTable[key]);
				var count = def.GetValue(pair.Value).GetRandomInt(null);
				var countModify = Mathf.Max(1, Utils.RoundToRandomInt(StatModifiersManager.Instance.ApplyModifiers(count, null, "df-resources")));
				wantedResourceCounts[pair.Key] = countModify;
			}

			// Must-have amounts are added on top of the rolled counts, not in place of them.
			if (genParams.resourceSpawnDefs.mustHaves != null)
				foreach (var x in genParams.resourceSpawnDefs.mustHaves)
					wantedResourceCounts[x.resourceObj] = wantedResourceCounts.GetOrDefault(x.resourceObj) + x.amount;

			// A ruin type always ends up wanted exactly once, overriding any earlier count.
			if (genParams.ruinType != null)
				wantedResourceCounts[genParams.ruinType] = 1;

			// Arrays are sized HighestIslandId + 1 so an island id can index them directly.
			designatedIslands = new bool[islandsMap.HighestIslandId + 1];
			islandResourceDesignations = new MapSpawnType[designatedIslands.Length];
			islandResourceCounts = new int[designatedIslands.Length];
			islandTypes = new IslandType[designatedIslands.Length];
			islandCountPerResource = new Dictionary<MapSpawnType, int>();
			//	Spawn must haves
			Debug.Log("Spawning must-haves");
			// Must-haves go first so they claim islands inside their own distance before the
			// general ranges use them up.
			SpawnMustHaves(islandsMap, genParams);
			//	Set minimum of each resource
			Debug.Log("Designating minimum resources");
			DesignateMinimums(islandsMap, genParams);
			//	Set additional resources
			Debug.Log("Designating additional resources");
			DesignateRemainingIslands(islandsMap, genParams);
			//	Set resources count
			Debug.Log("Setting resource amounts per island");
			SetResourceAmounts(islandsMap, genParams);

			// Spawn each island separately
			Debug.Log("Spawning");
			SpawnByTypes(mapInstance, islandsMap, genParams);
		}

		protected void SpawnMustHaves(IslandsMap islandsMap, MapGenParams genParams)
		{
			if (genParams.resourceSpawnDefs.mustHaves != null)
				foreach (var mustHave in genParams.resourceSpawnDefs.mustHaves)
				{
					for (int i = 0; i < mustHave.amount; i++)
					{
						// Each unit of a must-have claims one whole island; the item count per
						// island is set later.
						var designatedIsland = DesignateRandomIslandToResource(islandsMap, mustHave.resourceObj, mustHave.distance);

						if (!designatedIsland)
						{
							Debug.LogWarning("Not enough fitting islands for musthaves: " + mustHave.resourceObj.Key);
							// Stops only this must-have; the other must-haves are still tried.
							break;
						}
					}
				}
		}

		protected void DesignateMinimums(IslandsMap islandsMap, MapGenParams genParams)
		{
			foreach (var resourcePair in wantedResourceCounts)
			{
				// Example: 7 wanted items need ceil(7 / 3) = 3 islands.
				var neededIslandCount = Mathf.CeilToInt(resourcePair.Value / (float)MaxResourcesPerIsland);
				var range = genParams.resourceSpawnDefs.GetDistanceRange(resourcePair.Key);
				// Starts from the islands already held, so must-have islands count toward the
				// minimum.
				for (int i = islandCountPerResource.GetOrDefault(resourcePair.Key, 0); i < neededIslandCount; i++)
				{
					var designatedIsland = DesignateRandomIslandToResource(islandsMap, resourcePair.Key, range);

					if (!designatedIsland)
					{
						Debug.LogWarning("Not enough fitting islands for DesignateMinimums: " + resourcePair.Key.Key);
						break;
					}
				}
			}
		}

		protected bool DesignateRandomIslandToResource(IslandsMap islandsMap, MapSpawnType resource, RangeValue distance)
		{
			// Find random island in range
			var island = GetRandomIsland(islandsMap, distance, x => !designatedIslands[x]);

			// A result of 0 is treated as no island found.
			if (island == 0)
				return false;

			// Set the island to resource
			islandTypes[island] = IslandType.Resource;
			islandResourceDesignations[island] = resource;
			islandCountPerResource[resource] = islandCountPerResource.GetOrDefault(resource, 0) + 1;

			//	Mark as complete
			designatedIslands[island] = true;
			return true;
		}

		protected void DesignateRemainingIslands(IslandsMap islandsMap, MapGenParams genParams)
		{
			//	Set the resource table
			var mapTypeRandom = new RandomSelectionWithMemory<IslandType>(genParams.islandTypeChances, 0.75f);
			// Remaining item budget per resource; each designated island takes 1. Example: 7
			// wanted with 3 islands leaves 4. Float because it serves as a weight.
			var neededPerResource = wantedResourceCounts.ToDictionary(x => x.Key, x => (float)x.Value);
			int resourceIslandsCreated = 0;
			//	Simulate current choices
			foreach (var pair in islandCountPerResource)
			{
				resourceIslandsCreated += pair.Value;

				var resource = pair.Key;
				if (neededPerResource.ContainsKey(resource))
					neededPerResource[resource] -= pair.Value;
			}
			if (resourceIslandsCreated > 0)
				mapTypeRandom.SimulateChoices(new Dictionary<IslandType, int> { { IslandType.Resource, resourceIslandsCreated } });

			//	For each non filled island, determine what will be in it
			var unprocessed = new List<int>();
			// Ids below 2 are never processed here, nor in SetResourceAmounts and SpawnByTypes.
			for (int i = 2; i <= islandsMap.HighestIslandId; i++)
				if (!designatedIslands[i])
					unprocessed.Add(i);
			while (unprocessed.Count > 0)
			{
				// Random order keeps roles from following island ids.
				var unprocessedIdx = random.RangeInt(0, unprocessed.Count);
				var currentIland = unprocessed[unprocessedIdx];

				unprocessed.RemoveAt(unprocessedIdx);

				// If no tiles in island, mark empty
				var tiles = islandsMap.GetIslandTiles(currentIland);
				// Islands with no tiles get NA and are never rolled.
				if (tiles == null || tiles.IsEmpty())
				{
					Debug.LogWarning("Island tiles are null: " + currentIland);
					islandTypes[currentIland] = IslandType.NA;
					designatedIslands[currentIland] = true;
					continue;
				}

				//	Determine type
				var islandType = mapTypeRandom.GetRandomKey();

				//	Designate all island tiles to the type
				islandTypes[currentIland] = islandType;
				designatedIslands[currentIland] = true;

				//	If made to a resource
				if (islandType == IslandType.Resource)
				{
					// Only resources with budget left whose distance range contains this island
					// are eligible, weighted by their remaining budget. Example: budgets 4 and 1
					// give the first 4 picks in 5.
					var resourceChance = neededPerResource
						.Where(x => x.Value > 0 && genParams.resourceSpawnDefs.GetDistanceRange(x.Key).IsInRange(distances[currentIland]))
						.Select(x => x.Key)
						.GetRandomByChances(x => neededPerResource[x]);
					if (resourceChance == null)
					{
						// With no eligible resource, the island becomes an enemy island.
						islandTypes[currentIland] = IslandType.Enemies;
					}
					else
					{
						islandResourceDesignations[currentIland] = resourceChance;
						islandCountPerResource[resourceChance] = islandCountPerResource.GetOrDefault(resourceChance, 0) + 1;
						neededPerResource[resourceChance]--;
					}
				}
			}
		}

		protected void SetResourceAmounts(IslandsMap islandsMap, MapGenParams genParams)
		{
			// Determine how many resources to put on each resource island
			var resourcesByType = new Dictionary<MapSpawnType, List<int>>();
			// Groups resource islands by their designated resource.
			for (int i = 2; i <= islandsMap.HighestIslandId; i++)
			{
				if (islandTypes[i] != IslandType.Resource)
					continue;
				var resource = islandResourceDesignations[i];
				resourcesByType.GetOrAddNew(resource).Add(i);
			}

			foreach (var countPair in wantedResourceCounts)
			{
				var resourceCount = countPair.Value;
				var resourceType = countPair.Key;

				// A wanted resource with no island leaves its items unplaced.
				if (!resourcesByType.ContainsKey(resourceType))
				{
					Debug.LogWarning("Not enough fitting islands for resource: " + resourceType.Key);
					continue;
				}

				// First put at least 1 resource in each island
				foreach (var island in resourcesByType[resourceType])
				{
					// Every island of the resource gets at least one item, even when that drives
					// resourceCount below zero, in which case nothing more is added.
					islandResourceCounts[island] = 1;
					resourceCount--;
				}

				var fittingIslands = resourcesByType[resourceType];
				// Then put the remaining
				while (resourceCount > 0)
				{
					// Weighted by GetIslandFillChance, where full islands weigh 0; a result of 0
					// is treated as none left.
					var randomIsland = fittingIslands.GetRandomByChances(GetIslandFillChance);

					// All islands full for this resources
					if (randomIsland == 0)
					{
						Debug.LogWarning("Not enough fitting islands for resource: " + resourceType.Key);
						break;
					}

					// Fill it		
					islandResourceCounts[randomIsland]++;
					resourceCount--;
					// Full islands leave the list. The list is the one stored in resourcesByType,
					// which nothing reads afterwards.
					if (islandResourceCounts[randomIsland] >= MaxResourcesPerIsland)
					{
						// Remove island if full
						fittingIslands.Remove(randomIsland);
						// Check if there are any islands remaining
						if (fittingIslands.Count == 0 && resourceCount > 0)
						{
							Debug.LogWarning("Not enough fitting islands for resource: " + resourceType.Key);
							break;
						}
					}
				}
			}
		}

		protected void SpawnByTypes(MapInstance map, IslandsMap islandsMap, MapGenParams genParams)
		{
			// NA and Empty islands can only get a destructible; enemy islands add enemies at
			// multiplier 1; resource islands get their items and usually enemies.
			for (int i = 2; i <= islandsMap.HighestIslandId; i++)
			{
				var islandType = islandTypes[i];
				//	Fill the island
				switch (islandType)
				{
					case IslandType.NA:
					case IslandType.Empty:
						SpawnEmpty(map, islandsMap, i, genParams);
						break;
					case IslandType.Enemies:
						{
							SpawnEmpty(map, islandsMap, i, genParams);
							SpawnEnemies(map, islandsMap, i, genParams, 1);
						}
						break;
					case IslandType.Resource:
						{
							var resource = islandResourceDesignations[i];
							var amount = islandResourceCounts[i];
							SpawnIslandResources(map, islandsMap, i, resource, amount, genParams);
						}
						break;
				}
			}
		}

		protected int GetRandomIsland(IslandsMap islandsMap, RangeValue distance, Func<int, bool> filterOrig)
		{
			var min = Mathf.RoundToInt(distance.min);
			var max = Mathf.RoundToInt(distance.max);
			// Whatever filter the caller passes, islands without tiles are always excluded.
			var filter = filterOrig == null
				? (Func<int, bool>)(islandId => islandsMap.GetIslandTiles(islandId) != null && !islandsMap.GetIslandTiles(islandId).IsEmpty())
				: (x => islandsMap.GetIslandTiles(x) != null && !islandsMap.GetIslandTiles(x).IsEmpty() && filterOrig(x));
			return islandsMap.GetIslandsInDistnace(IslandsMap.CityIslandId, min, max, filter).GetRandomElement();
		}

		protected void SpawnIslandResources(MapInstance map, IslandsMap islandsMap, int islandId, MapSpawnType resource, int amount, MapGenParams genParams, bool spawnEnemies = true)
		{
			// Spawn main resource
			if (resource.MainSpawn != null)
				SpawnIslandObjects(map, islandsMap, islandId, resource.MainSpawn, amount);

			// Spawn resource sub objects
			if (resource.SubSpawnObj != null)
			{
				// The sub-object count is rolled on its own and does not depend on the main item
				// amount.
				var subSpawnAmount = resource.SubSpawnAmount.GetRandomInt(null);
				SpawnIslandObjects(map, islandsMap, islandId, resource.SubSpawnObj, subSpawnAmount);
			}

			//	Spawn enemies
			if (spawnEnemies && genParams.mapDifficulty > 0)
			{
				// Resources without a difficulty modifier use 1.
				float difficultyMultiplier = genParams.resourceSpawnDefs.resourceDifficultyModifiers.GetOrDefault(resource, 1.0f);
				SpawnEnemies(map, islandsMap, islandId, genParams, difficultyMultiplier);
			}
		}

		protected void SpawnEmpty(MapInstance map, IslandsMap islandsMap, int islandId, MapGenParams genParams)
		{
			// Drawn through BoolWithMemoryManager under one key shared by every island, with
			// destructSpawnChance as the chance.
			if (BoolWithMemoryManager.GetBool("~dest-spawn~", destructSpawnChance))
			{
				var resource = TypesManager.Instance.GetByKey<MapSpawnType>("destructible-generic");
				// spawnEnemies is false, so an empty island never gains enemies this way.
				SpawnIslandResources(map, islandsMap, islandId, resource, 1, genParams, false);
			}
		}

		protected void SpawnIslandObjects(MapInstance map, IslandsMap islandsMap, int islandId, MapObjectType objType, int amount)
		{
			var islandPositions = islandsMap.GetIslandTiles(islandId)?.ToArray();
			if (islandPositions == null)
			{
				Debug.LogWarning("Island tiles are null: " + islandId);
				return;
			}

			for (int i = 0; i < amount; i++)
			{
				// Up to 100 tries per object, each with a random tile and a rotation from 0 to 3.
				for (int j = 0; j < 100; j++)
				{
					var rotation = UnityEngine.Random.Range(0, 4);
					var tile = islandPositions.GetRandomElement();
					if (tile == null)
					{
						Utils.LogException("Can't find any positions in island " + islandId);
						break;
					}

					// The whole footprint must be inside the map, on this island and free of
					// objects.
					if (!CanHoldObject(tile, objType.Size, rotation, map, (x, y) => islandsMap.GetTileIsland(x, y) == islandId && map.ObjectsManager.GetObjectsInTile(new GridPosition(x, y)).IsEmpty()))
						if (j == 99)
						{
							Debug.LogWarning("Can't create enough objects of type " + objType.Id + " in island " + islandId);
							break;
						}
						else
							continue;

					// The object is created at the center of its footprint, not at the tile
					// picked.
					var calc = new MapObjectPositionCalc(tile.ToWorldCenter(), objType.Size, rotation);
					map.AddMapObject(objType.CreateObjectState(calc.center, rotation));
					break;
				}
			}
		}

		protected void SpawnEnemies(MapInstance map, IslandsMap islandsMap, int islandId, MapGenParams genParams, float difficultyMultiplier)
		{
			var islandPositions = islandsMap.GetIslandTiles(islandId)?.ToArray();
			if (islandPositions == null)
			{
				Debug.LogWarning("Island tiles are null: " + islandId);
				return;
			}

			// Farther islands feed a larger distance into the tier lookup.
			var distance = distances[islandId];

			var enemies = GetIslandEnemiesByTier(genParams.mapDifficulty, distance, genParams.biome, difficultyMultiplier);
			EnemySpawnUtils.SpawnSet(
				enemies,
				map,
				unitType =>
				{
					// Returning null tells SpawnSet there is no position for this unit.
					if (islandPositions.Length == 0)
						return null;
					// A position is rejected while a blocker in it carries a tag the unit is
					// blocked by; null comes back after 100 failures.
					for (var i = 0; i < 100; i++)
					{
						var position = islandPositions.GetRandomElement();
						if (!IsPositionFree(position, map, unitType))
						{
							if (i != 99)
								continue;
							Debug.LogWarning("Can't create enough units of type " + unitType.Id + " in island " + islandId);
							break;
						}
						return position;
					}
					return null;
				}
			);
		}

		protected bool CanHoldObject(GridPosition centerPos, GridPosition size, int rotation, MapInstance map, Func<int, int, bool> isAvailable)
		{
			// Works out every grid cell the rotated footprint covers; one cell out of bounds or
			// unavailable fails the whole placement.
			var calc = new MapObjectPositionCalc(centerPos.ToWorldCenter(), size, rotation);
			foreach (var pos in calc.gridPositions)
			{
				if (!MapUtils.IsInBounds(pos.x, pos.y, map.Size.x, map.Size.y))
					return false;
				if (!isAvailable(pos.x, pos.y))
					return false;
			}

			return true;
		}

		protected bool IsPositionFree(GridPosition pos, MapInstance map, UnitType unitType)
		{
			// Blocked as soon as any blocker in the tile has any of the unit's blocking tags.
			foreach (var blocker in map.GetPossibleBlockersInTile(pos))
				foreach (var tag in unitType.BlockedByTags)
					if (blocker.HasTag(tag))
						return false;
			return true;
		}

		protected EnemySpawnSetInstance GetIslandEnemiesByTier(int difficultyTier, int distance, BiomeType biome, float difficultyMultiplier)
		{
			return EnemySpawnUtils.GetIslandSpawnFromTier(difficultyTier, distance, biome, difficultyMultiplier);
		}

		private float GetIslandFillChance(int x)
		{
			// Farther and emptier islands weigh more. Example: distance 4 with 1 item gives 4 - 1
			// + 3 - 1 = 5; with 3 items the weight is 0.
			return islandResourceCounts[x] < MaxResourcesPerIsland ? distances[x] - 1 + MaxResourcesPerIsland - islandResourceCounts[x] : 0;
		}
	}
}
