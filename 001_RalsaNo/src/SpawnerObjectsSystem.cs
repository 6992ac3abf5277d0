/*
 * Drives enemy raids from spawner objects. Each tick, every enabled spawner moves its spawn time
 * forward, either by elapsed time or from lost health; some spawners do this only while their
 * building runs a given recipe. CheckAndSpawnRaids then spawns every wave of the spawner's plan
 * that is due. Each wave becomes a set of enemies scaled by map difficulty and by island distance
 * to the city. The enemies are placed on random open tiles near the spawner that border blocked
 * ground.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
	public class SpawnerObjectsSystem
	{
		protected MapInstance map;
		protected BlockedTilesManager blockManager;
		protected DisabledObjectsSystem disableSystem;

		protected HashSet<MapObjectComponentEnemySpawner> spawnerObjects = new HashSet<MapObjectComponentEnemySpawner>();

		public SpawnerObjectsSystem(MapInstance map, BlockedTilesManager blockManager, DisabledObjectsSystem disableSystem)
		{
			this.map = map;
			this.blockManager = blockManager;
			this.disableSystem = disableSystem;

			map.ObjectsManager.RegisterComponentHandler<MapObjectComponentEnemySpawner>(AddSpawner, RemoveSpawner);
		}

		public void Simulate(float deltaTime, float unscaledTime)
		{
			foreach (MapObjectComponentEnemySpawner spawner in spawnerObjects)
			{
				if (disableSystem.IsObjectEnabled(spawner.MapObject))
				{
					if (spawner.OnlyActiveOnProduction != null)
					{
						MapObjectComponentProduction production = spawner.MapObject.GetComponentOfType<MapObjectComponentProduction>();

						// A spawner tied to a recipe stays idle, with its time frozen, unless the
						// object's production runs exactly that recipe.
						if (production == null || production.CurrentProduction != spawner.OnlyActiveOnProduction)
						{
							continue;
						}
					}

					if (spawner.IsConnectedToHealth)
					{
						if (spawner.Health == null) continue;
						// Health drives the timeline: at 75% health and an EndTime of 200 the time
						// is 0.25 * 200 = 50, so damage brings later waves forward.
						spawner.SpawnerTime = (1 - spawner.Health.HealthPercent) * spawner.SpawnPlan.EndTime;
					}
					else
					{
						spawner.SpawnerTime += deltaTime;
					}

					CheckAndSpawnRaids(spawner);
				}
			}
		}

		private void CheckAndSpawnRaids(MapObjectComponentEnemySpawner spawner)
		{
			// Copied to a list so RemoveRaid can change the plan while the loop runs.
			List<PlannedRaid> activeRaids = spawner.SpawnPlan.GetActiveRaids(spawner.SpawnerTime).ToList();

			foreach (PlannedRaid activeRaid in activeRaids)
			{
				PlannedWave wave = activeRaid.GetNextWaveIfTime(spawner.SpawnerTime);

				while (wave != null)
				{
					GridPosition position = spawner.MapObject.CenterPosition.ToGridPosition();
					int island = SystemsManager.Instance.MapManager.CityMap.IslandsMap.GetTileIsland(position.x, position.y);

					// The distance from the island under the spawner's centre tile to the city
					// island feeds the spawn set's strength.
					int closestDistToCenter = SystemsManager.Instance.MapManager.CityMap.IslandsMap.GetDistances(IslandsMap.CityIslandId)[island];
					float extraValue = 1;

					SpawnEnemiesNearSpawner(SystemsManager.Instance.MapManager.CityMap.GenParams, closestDistToCenter, spawner.MapObject.Positions,
						wave.EnemyStrength * extraValue, wave.ExtraDifficultyLevel);

					activeRaid.RemoveNextWave();
					// Later waves are checked against the same time as the first check, so
					// several due waves spawn in one tick.
					wave = activeRaid.GetNextWaveIfTime(spawner.SpawnerTime);
				}

				if (activeRaid.RemainingWaves == 0)
				{
					spawner.SpawnPlan.RemoveRaid(activeRaid);
				}
			}
		}

		protected void SpawnEnemiesNearSpawner(MapGenParams genParams, int distance, IEnumerable<GridPosition> spawnerPositions,
			float extraValueMul, int extraDifficultyLevel)
		{
			// Difficulty is the map's difficulty plus the wave's extra level.
			EnemySpawnSetInstance spawnSet = EnemySpawnUtils.GetSpawnerSpawnFromStrength(genParams.mapDifficulty + extraDifficultyLevel, distance, genParams.biome, extraValueMul);

			EntityFilterType enemyBlockFilter = TypesManager.GetByKeyWithNull<EntityFilterType>("block-enemy");
			bool[,] blockedTiles = blockManager.GetOrCreateBlockerMap(enemyBlockFilter).blockedTiles;

			// Searches in four directions over tiles open to enemies, between the minimum and
			// maximum spawn range from the spawner.
			MapSearcher mapSearcher = new MapSearcher(map.Size).SetAllowDiagonal(false)
				.SetValidFunc((x, y) => !blockedTiles[x, y])
				.SetSearchDistance(NumericConstants.TempSpawnerSpawnRangeMin, NumericConstants.TempSpawnerSpawnRangeMax);


			List<GridPosition> possibleGrids = mapSearcher.GetConnectedNeighborsWithFilter(spawnerPositions, x => IsEdgeTile(x, blockedTiles));

			if (possibleGrids.Count == 0)
			{
				// With no open edge tile nearby, the wave is reported and nothing spawns; the
				// caller still removes the wave.
				Utils.LogException("No possible spawn grids near spawner. not spawning.");
				return;
			}

			bool appearSoundUsed = false;

			// Each spawned enemy gets a random candidate tile, so several enemies may share one
			// tile.
			Func<GridPosition> target = () =>
			{
				if (possibleGrids.Count == 0) return null;
				return possibleGrids[UnityEngine.Random.Range(0, possibleGrids.Count)];
			};

			Action<Unit, GridPosition> onSpawn = (spawn, grid) =>
			{
				GameObject prefab = string.IsNullOrEmpty(spawn.Type.AppearPrefab) ? null : ResourceLoader<GameObject>.GetResource("Prefabs/Other", spawn.Type.AppearPrefab);
				if(prefab != null)
				{
					UnityEngine.Object.Instantiate(prefab, spawn.CenterPosition.ToVector3(spawn.MapInstance.FloorHeightManager.GetHeight(spawn.CenterPosition.ToGridPosition())), Quaternion.identity);
				}
				// The appear sound plays at most once per call, however many enemies spawn.
				if (spawn.Type.AppearSound != null && !appearSoundUsed)
				{
					appearSoundUsed = true;
					AudioManager.PlayClipAtCamera(spawn.Type.AppearSound);
				}
			};

			EnemySpawnUtils.SpawnSet(spawnSet, map, target, onSpawn);
		}

		protected void AddSpawner(MapObjectComponentEnemySpawner component)
		{
			spawnerObjects.Add(component);
		}

		protected void RemoveSpawner(MapObjectComponentEnemySpawner component)
		{
			spawnerObjects.Remove(component);
		}

		protected bool IsEdgeTile(GridPosition pos, bool[,] blockedTiles)
		{
			if (blockedTiles[pos.x, pos.y]) return false;

			// (i == x) != (j == y) holds only for the four orthogonal neighbours: (x-1, y) passes,
			// while (x-1, y-1) and the tile itself fail. An open tile counts as an edge when one
			// of those neighbours is blocked or off the map.
			for (int i = pos.x - 1; i <= pos.x + 1; i++)
			{
				for (int j = pos.y - 1; j <= pos.y + 1; j++)
				{
					if ((i == pos.x) != (j == pos.y))
					{
						if (!MapUtils.IsInBounds(i, j, blockedTiles) || blockedTiles[i, j])
						{
							return true;
						}
					}
				}
			}

			return false;
		}
	}
}
