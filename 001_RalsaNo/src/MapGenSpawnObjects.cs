/*
 * A map generation step that places map objects in clusters around an anchor tile. For each
 * configured spawn it picks up to count cluster centres at random. These come from free tiles
 * connected to the anchor within a distance band, and each chosen centre strikes out nearby
 * candidates. Inside each cluster it places up to objectsPerCluster objects, each with a random
 * rotation, on spots where the whole footprint is on tiles still marked open. All objects of a
 * spawn are added to the map only after its clusters are done, so they count as occupying tiles
 * only for later spawns. Centres can be stored under a name for a later step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
namespace RalsaNo
{
	public class MapGenSpawnObjects: TileMapGenStep
	{
		/// <summary>
		/// Static, so setting it turns off PerformStep for every instance.
		/// </summary>
		public static bool skip = false;
		protected RandomGenerator random;
		protected string mapName;
		protected GridPosition anchorPosition;
		/// <summary>
		/// Settings of one configured spawn entry; distances are in tiles.
		/// </summary>
		protected struct SpawnInstance
		{
			public int minDistance;
			public int maxDistance;
			public MapObjectType objType;
			public int count;

			public int objectsPerCluster;
			public int minDistanceBetweenClusters;
			public int minDistanceInCluster;
			public int maxDistanceInCluster;
			public HashSet<int> terrainIds;
			public string saveClustersName;
		}

		protected SpawnInstance[] spawns;
		protected string[] spawnNames; // For debug

		public MapGenSpawnObjects(TileBasedMapGenerator gen, ConfigEntity config) : base(gen, config)
		{
			// With "randomgen" configured, rotations draw from a generator shared through the
			// generator's data; otherwise a new RandomGenerator is used.
			random = config.HasChild("randomgen") ? gen.GetData<RandomGenerator>(config.GetValue<string>("randomgen")) : new RandomGenerator();
			mapName = config.GetValue<string>("mapname");
			// Read from the config together with gen.sizeRef.
			anchorPosition = config.GetGridFromFloatAndMul("anchorposition", gen.sizeRef);
			var spawnsConfig = config.GetChild("spawns");
			// Both arrays are filled in GetChildEntities order, so index i in spawns matches
			// spawnNames[i].
			spawns = new SpawnInstance[spawnsConfig.ChildNames.Length];
			spawnNames = new string[spawns.Length];
			int i = 0;

			foreach(var data in spawnsConfig.GetChildEntities())
			{
				// Defaults: mindistance 0, maxdistance 9999, amount 1, one object per cluster, 2
				// to 8 tiles inside a cluster. Distances and amount are read with GetIntAbsOrRel
				// against gen.sizeRef.
				var spawn = new SpawnInstance(){
					minDistance = data.GetIntAbsOrRel("mindistance", gen.sizeRef, 0),
					maxDistance = data.GetIntAbsOrRel("maxdistance", gen.sizeRef, 9999),
					objType = TypesManager.GetByKey<MapObjectType>(data.GetValue<string>("object")),
					count = data.GetIntAbsOrRel("amount", gen.sizeRef, 1),
					objectsPerCluster = data.GetValueOrDefault<int>("objects-per-cluster", 1),
					minDistanceBetweenClusters = data.GetIntAbsOrRel("min-distance-between-clusters", gen.sizeRef),
					minDistanceInCluster = data.GetValueOrDefault<int>("min-distance-in-cluster", 2),
					maxDistanceInCluster = data.GetValueOrDefault<int>("max-distance-in-cluster", 8),
					terrainIds = new HashSet<int>(data.ParseSet("terrains").Select(x => TypesManager.GetByKeyWithNull<TerrainType>(x).Id)),
					saveClustersName = data.GetValueOrDefault<string>("cluster-name")
				};
				spawns[i] = spawn;
				spawnNames[i] = data.Key;
				++i;
			}

		}

		public override void PerformStep()
		{
			if(skip) return;
			var map = gen.GetData<MapInstance>(mapName);

			for(int j = 0; j < spawns.Length; ++j)
			{
				var spawn = spawns[j];
				var positionsToAdd = new List<Pair<WorldPosition, int>>(); // position/rotation pairs
				var clusterPositions = new List<GridPosition>();

				// Candidate centres are tiles connected to the anchor at distance minDistance to
				// maxDistance, kept only if they are free.
				var possiblePositions = new List<GridPosition>(map.GetConnectedNeighbors(anchorPosition, spawn.minDistance, spawn.maxDistance, (src, dst) => true, false).Where(x => IsPositionFree(x, map, spawn)));
				for(int i = 0; i < spawn.count; ++i)
				{
					// NA means no candidate is left; the spawn then keeps the centres found so
					// far.
					var clusterPos = possiblePositions.GetRandomElement(GridPosition.NA);
					if(clusterPos == GridPosition.NA)
					{
						Debug.LogWarningFormat("Couldn't create enough objects of type {0}. Min/Max: {1}/{2}. Created {3} out of {4}"
						, spawn.objType.Key, spawn.minDistance, spawn.maxDistance, i, spawn.count);
						break;
					}
					clusterPositions.Add(clusterPos);

					// Tiles within minDistanceBetweenClusters of the new centre, reached only
					// through free tiles, are removed from the candidates. With a value of 6, no
					// later centre can be 6 or fewer such steps away.
					var positionsToRemove = new HashSet<GridPosition>(map.GetConnectedNeighbors(clusterPos, 0, spawn.minDistanceBetweenClusters, (src, dst) => IsPositionFree(dst, map, spawn), true));
					possiblePositions = possiblePositions.Where(x => !positionsToRemove.Contains(x)).ToList();
				}

				foreach(var clusterPos in clusterPositions)
				{
					// A fresh grid for each cluster marks the tiles that objects of this cluster
					// may still cover.
					var clusterFreePositions = new bool[map.Size.x, map.Size.y];
					var positions = map.GetConnectedNeighbors(clusterPos, 0, spawn.maxDistanceInCluster, (src, dst) => IsPositionFree(dst, map, spawn));
					foreach(var pos in positions)
					{
						clusterFreePositions[pos.x, pos.y] = true;
					}

					for(int i = 0; i < spawn.objectsPerCluster; ++i)
					{
						// Drawn per object before the fit test, because the footprint depends on
						// the rotation.
						var rotation = random.RangeInt(0,4);
						// Keeps centre tiles whose whole rotated footprint lies on tiles that are
						// still marked.
						var possibleObjPositions = new List<GridPosition>(positions.Where(x => CanHoldObject(x, spawn.objType.Size, rotation, clusterFreePositions)));
						if(possibleObjPositions.Count == 0)
						{
							Debug.LogWarningFormat("Not enough space in cluster. Spawned {0} of {1} in spawn {2}"
								, i, spawn.objectsPerCluster, spawnNames[j]);
							break;
						}

						// MapObjectPositionCalc turns the chosen tile's world centre, size and
						// rotation into the object's centre and its grid footprint.
						var calc = new MapObjectPositionCalc(possibleObjPositions.GetRandomElement(GridPosition.NA).ToWorldCenter(), spawn.objType.Size, rotation, true);

						positionsToAdd.Add(new Pair<WorldPosition, int>(calc.center, rotation));
						// Unmarking the footprint and every tile within minDistanceInCluster of it
						// keeps later objects in this cluster at least that far apart.
						var positionsToRemove = new HashSet<GridPosition>(map.GetConnectedNeighbors(calc.gridPositions, 0, spawn.minDistanceInCluster, (x, y) => true, true));
						foreach(var posToRemove in positionsToRemove)
						{
							clusterFreePositions[posToRemove.x, posToRemove.y] = false;
						}
				
					}
				}


				foreach(var pair in positionsToAdd)
				{
					map.AddMapObject(spawn.objType.CreateObjectState(pair.first, pair.second));
				}
				// Saves the chosen centres, even when fewer than count were found.
				if(!string.IsNullOrEmpty(spawn.saveClustersName))
				{
					gen.SetData(spawn.saveClustersName, clusterPositions);
				}
			}
		}

		/// <summary>
		/// A tile is free when its terrain is in the spawn's set and it holds no map object.
		/// </summary>
		protected bool IsPositionFree(GridPosition pos, MapInstance map, SpawnInstance spawn)
		{
			return spawn.terrainIds.Contains(map.GetTerrainIntile(pos.x, pos.y).Id) && map.ObjectsManager.GetObjectsInTile(pos).IsEmpty();
		}

		/// <summary>
		/// Returns false as soon as any footprint tile falls outside the grid or is unmarked.
		/// </summary>
		protected bool CanHoldObject(GridPosition centerPos, GridPosition size, int rotation, bool[,] possiblePositions)
		{
			var objPositions = new MapObjectPositionCalc(centerPos.ToWorldCenter(), size, rotation, true).gridPositions;

			foreach(var pos in objPositions)
			{
				if(!possiblePositions.IsInBounds(pos.x, pos.y)) return false;
				if(!possiblePositions[pos.x, pos.y]) return false;
			}
			return true;
		}
	}
}
