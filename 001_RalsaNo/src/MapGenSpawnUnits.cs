/*
 * A map generation step that places units in clusters. Cluster centres are either picked around an
 * anchor tile, as in MapGenSpawnObjects, or taken from a saved list of grid positions. For each
 * centre it moves to the closest free tile without diagonal steps and collects the free tiles
 * within maxDistanceInCluster. It then adds units one at a time, removing tiles near each placed
 * unit from that pool. Here a tile is free when no possible blocker in it carries a tag the unit
 * type is blocked by, and its terrain is allowed.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
namespace RalsaNo
{
	public class MapGenSpawnUnits: TileMapGenStep
	{
		protected RandomGenerator random;
		protected string mapName;
		protected GridPosition anchorPosition;
		protected struct SpawnInstance
		{
			public int minDistance;
			public int maxDistance;
			public UnitType unitType;
			public int count;
			/// <summary>
			/// Name of a stored List&lt;GridPosition&gt;. When set, count, the distance band and
			/// cluster spacing are not used for picking centres.
			/// </summary>
			public string useSavedName;

			public int objectsPerCluster;
			public int minDistanceBetweenClusters;
			public int minDistanceInCluster;
			public int maxDistanceInCluster;
			public HashSet<int> terrainIds;
		}

		protected SpawnInstance[] spawns;

		public MapGenSpawnUnits(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config)
		{
			random = config.HasChild("randomgen") ? gen.GetData<RandomGenerator>(config.GetValue<string>("randomgen")) : new RandomGenerator();
			mapName = config.GetValue<string>("mapname");
			anchorPosition = config.GetGridFromFloatAndMul("anchorposition", gen.sizeRef);
			var spawnsConfig = config.GetChild("spawns");
			spawns = new SpawnInstance[spawnsConfig.ChildNames.Length];
			int i = 0;

			foreach(var data in spawnsConfig.GetChildEntities())
			{
				// Same defaults as object spawns, except maxDistanceInCluster defaults to 5.
				var spawn = new SpawnInstance(){
					minDistance = data.GetIntAbsOrRel("mindistance", gen.sizeRef, 0),
					maxDistance = data.GetIntAbsOrRel("maxdistance", gen.sizeRef, 9999),
					unitType = TypesManager.GetByKey<UnitType>(data.GetValue<string>("unit")),
					useSavedName = data.GetValueOrDefault<string>("use-saved-locations"),

					count = data.GetIntAbsOrRel("amount", gen.sizeRef, 1),
					objectsPerCluster = data.GetValueOrDefault<int>("objects-per-cluster", 1),
					minDistanceBetweenClusters = data.GetIntAbsOrRel("min-distance-between-clusters", gen.sizeRef),
					minDistanceInCluster = data.GetValueOrDefault<int>("min-distance-in-cluster", 2),
					maxDistanceInCluster = data.GetValueOrDefault<int>("max-distance-in-cluster", 5),
					terrainIds = new HashSet<int>(data.ParseSet("terrains").Select(x => TypesManager.GetByKeyWithNull<TerrainType>(x).Id)),
				};
				spawns[i] = spawn;
				i++;
			}

		}

		public override void PerformStep()
		{
			var map = gen.GetData<MapInstance>(mapName);
			for(int j = 0; j < spawns.Length; ++j)
			{
				var spawn = spawns[j];
                var clusterPositions = new List<GridPosition>();

				if(string.IsNullOrEmpty(spawn.useSavedName))
				{
					// Candidate centres are the free tiles connected to the anchor within the
					// minDistance to maxDistance band.
					var possiblePositions = new List<GridPosition>(map.GetConnectedNeighbors(anchorPosition, spawn.minDistance, spawn.maxDistance, (src, dst) => true, false).Where(x => IsPositionFree(x, map, spawn)));
					for(int i = 0; i < spawn.count; ++i)
					{
						var clusterPos = possiblePositions.GetRandomElement(GridPosition.NA);
						if(clusterPos == GridPosition.NA)
						{
							Debug.LogWarningFormat("Couldn't create enough units of type {0}. Min/Max: {1}/{2}. Created {3} out of {4}"
							, spawn.unitType.Key, spawn.minDistance, spawn.maxDistance, i, spawn.count);
							break;
						}
						clusterPositions.Add(clusterPos);

						// Drops candidates within minDistanceBetweenClusters of the new centre,
						// reached through free tiles.
						var positionsToRemove = new HashSet<GridPosition>(map.GetConnectedNeighbors(clusterPos, 0, spawn.minDistanceBetweenClusters, (src, dst) => IsPositionFree(dst, map, spawn), true));
						possiblePositions = possiblePositions.Where(x => !positionsToRemove.Contains(x)).ToList();
					}
				}
				else
				{
					// The stored list object itself becomes clusterPositions.
					clusterPositions = gen.GetData<List<GridPosition>>(spawn.useSavedName);
				}

				foreach(var clusterPos in clusterPositions)
				{
					// Starts from the closest free tile to the centre using only straight moves,
					// so a saved centre on a blocked tile can still receive units.
					var validNeighbor = new MapSearcher(map.Size).SetAllowDiagonal(false).SetValidFunc((x,y) => IsPositionFree(new GridPosition(x,y), map, spawn)).GetClosestValidNeighbor(clusterPos);
					var positions = map.GetConnectedNeighbors(validNeighbor, 0, spawn.maxDistanceInCluster, (src, dst) => IsPositionFree(dst, map, spawn));

					for(int i = 0; i < spawn.objectsPerCluster; ++i)
					{
						// NA means the cluster's pool is used up, and the cluster stops there.
						var unitPosition = positions.GetRandomElement(GridPosition.NA);
						if(unitPosition == GridPosition.NA)
						{
							Debug.LogWarningFormat("Couldn't create enough units of type {0}. Min/Max: {1}/{2}. Created {3} out of {4}"
							, spawn.unitType.Key, spawn.minDistance, spawn.maxDistance, i, spawn.count);
							break;
						}
						// Units are added at once, unlike objects, which wait until their whole
						// spawn is placed.
						map.AddUnit(spawn.unitType.CreateUnitState(unitPosition.ToWorldPosition()));
				
						// Tiles within minDistanceInCluster of the unit are removed from the pool
						// whatever their state, keeping units in the cluster apart.
						var positionsToRemove = new HashSet<GridPosition>(map.GetConnectedNeighbors(unitPosition, 0, spawn.minDistanceInCluster, (x, y) => true, true));
						foreach(var posToRemove in positionsToRemove)
						{
							positions.Remove(posToRemove);
						}
					}
				}

			}

		}

		/// <summary>
		/// A blocker only counts if it has a tag listed in the unit type's BlockedByTags. An empty
		/// terrain set allows any terrain, unlike object spawns.
		/// </summary>
		protected bool IsPositionFree(GridPosition pos, MapInstance map, SpawnInstance spawn)
		{
			foreach(var blocker in map.GetPossibleBlockersInTile(pos))
			{
				foreach(var tag in spawn.unitType.BlockedByTags)
				{
					if(blocker.HasTag(tag)) 
					{
						return false;
					}
				}
			}
			return spawn.terrainIds.Count == 0 || spawn.terrainIds.Contains(map.GetTerrainIntile(pos.x, pos.y).Id);
		}
	}
}
