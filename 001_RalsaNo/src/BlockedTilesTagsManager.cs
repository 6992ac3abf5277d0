/*
 * Records, for every tile, which blocking tags are present and which affectors put them there, so
 * a tag stays on a tile until its last affector is removed. Affectors are the terrain, represented
 * by one shared object, and each pair of map object and block-around component registered through
 * the objects manager. Terrain data is built on the first query and rebuilt on every terrain
 * change. Listeners on onTileTagChanged hear only when a tag first appears on a tile or its last
 * affector leaves. Setting the static ignoreObject makes queries disregard blocks coming from that
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class BlockedTilesTagsManager {
		/// <summary>
		/// Static, so it affects queries on every instance; while it is set, affectors belonging to
		/// that object do not count as blocking.
		/// </summary>
		public static MapObject ignoreObject;
		
		public event Action<int, int, string, bool> onTileTagChanged;
		/// <summary>
		/// A single sentinel affector stands for all terrain-sourced tags, so terrain and objects
		/// can add the same tag to a tile independently.
		/// </summary>
		protected object terrainAffector = new object();
		
		/// <summary>
		/// Per tile, maps each tag to the set of affectors holding it. A null cell means the tile
		/// has no tags, and empty tag sets are removed, so ContainsKey alone means blocked.
		/// </summary>
		protected Dictionary<string, HashSet<object>>[,] blockedTilesData;
		/// <summary>
		/// The terrain tag set last applied to each tile, kept so exactly that set can be removed
		/// before the new terrain's tags are added.
		/// </summary>
		protected HashSet<string>[,] terrainBlockData;
		protected Dictionary<MapObject, HashSet<MapObjTypeComponentBlockAround>> areaBlockers;
		protected MapInstance map;
		protected bool initialized;

		public BlockedTilesTagsManager(MapInstance map) {
			areaBlockers = new Dictionary<MapObject, HashSet<MapObjTypeComponentBlockAround>>();
			this.map = map;
			blockedTilesData = new Dictionary<string, HashSet<object>>[map.Size.x, map.Size.y];
			terrainBlockData = new HashSet<string>[map.Size.x, map.Size.y];
			map.onTerrainsChanged += TerrainsChanged;
			
			map.ObjectsManager.RegisterTypeComponentHandler<MapObjTypeComponentBlockAround>(
				AddBlockedRange, RemoveBlockedRange);
		}

		public bool IsTileBlocked(int x, int y, string tag) {
			CheckInit();
			var tileData = blockedTilesData[x, y];
			if (tileData == null) {
				return false;
			}
			if (ignoreObject != null) {
				// Example: if a tag is held only by ignoreObject or its block-around pairs, no
				// other affector remains and the tile reads as free.
				return tileData.ContainsKey(tag) && tileData[tag].Count(affector => !IsBelongToMovingObject(affector)) > 0;
			}
			return tileData.ContainsKey(tag);
		}

		public bool IsTileBlocked(int x, int y, HashSet<string> blockersToCheck)
		{
			CheckInit();
			var tileData = blockedTilesData[x, y];
			if (blockersToCheck == null || tileData == null) {
				return false;
			}
			foreach (var blocker in blockersToCheck) {
				if (ignoreObject != null) {
					if (tileData.ContainsKey(blocker) && tileData[blocker].Count(affector => !IsBelongToMovingObject(affector)) > 0) {
						return true;
					}
				}else if(tileData.ContainsKey(blocker)){
					return true;
				}
			}
			return false;
		}

		protected void AddBlockedRange(MapObject obj, MapObjTypeComponentBlockAround component) {
			// A component already registered for this object is skipped, so its tiles are not
			// counted twice.
			if (areaBlockers.ContainsKey(obj) && areaBlockers[obj].Contains(component)) {
				return;
			}
			areaBlockers.GetOrAddNew(obj).Add(component);
			
			ModifyBlockedRange(obj, component, true);
		}
		
		protected void RemoveBlockedRange(MapObject obj, MapObjTypeComponentBlockAround component) {
			HashSet<MapObjTypeComponentBlockAround> componentSet;
			if (areaBlockers.TryGetValue(obj, out componentSet)) {
				componentSet.Remove(component);
				if (componentSet.Count == 0) {
					areaBlockers.Remove(obj);
				}
				ModifyBlockedRange(obj, component, false);
			}
		}
		
		protected void ModifyBlockedRange(MapObject obj, MapObjTypeComponentBlockAround component, bool isAdd) {
			int distance = component.Distance;
			
			GridPosition blockOrigin = obj.PositionCalculator.botLeft;
			GridPosition blockDest = obj.PositionCalculator.topRight;
			
			// The object's footprint grown by distance on every side; for example, footprint 2..3
			// with distance 1 scans 1..4 on each axis.
			GridPosition boundingBoxOrigin = new GridPosition(blockOrigin.x - distance, blockOrigin.y - distance);
			GridPosition boundingBoxDest = new GridPosition(blockDest.x + distance, blockDest.y + distance);

			// For gates, the tile under the object's center is left unblocked.
			GridPosition doorPos = (component.IsGate ? obj.CenterPosition.ToGridPosition() : null);

			for (int x = boundingBoxOrigin.x; x <= boundingBoxDest.x; ++x) {
				for (int y = boundingBoxOrigin.y; y <= boundingBoxDest.y; ++y) {
					if (doorPos != null && doorPos.x == x && doorPos.y == y) {
						continue;
					}
					if (!MapUtils.IsInBounds(x, y, map.Size.x, map.Size.y)) {
						continue;
					}
					// Without diagonals, box tiles farther than distance from the closest
					// footprint position are skipped, as measured by GetDistanceInSteps with its
					// last argument false.
					if (!component.AllowDiagonal && 
							MapUtils.GetDistanceInSteps(obj.PositionCalculator.GetClosestPosition(x, y), x, y, false) > distance) {
						continue;						
					}
					// The affector is a Tuple of object and component, which compares by value, so
					// RemoveBlockedRange can build an equal tuple to remove it.
					ModifyBlockedRange(x, y, component.BlockTags, Tuple.Create(obj, component), isAdd);
				}
			}
		}

		protected void ModifyBlockedRange(int x, int y, HashSet<string> blockTags, object affector, bool isAdd) {
			if (isAdd) {
				if (blockedTilesData[x, y] == null) {
					blockedTilesData[x, y] = new Dictionary<string, HashSet<object>>();
				}

				foreach (string tag in blockTags) {
					var affectorList = blockedTilesData[x, y].GetOrAddNew(tag);
					// The event fires only for the first affector of a tag, when the tile goes
					// from lacking the tag to having it.
					bool isNew = affectorList.Count == 0;
					affectorList.Add(affector);
					if (isNew) {
						onTileTagChanged?.Invoke(x, y, tag, isAdd);		
					}
				}
			} else {
				if (blockedTilesData[x, y] == null) {
					Debug.LogWarningFormat("Trying to remove tags from tile {0},{1} but it doesn't have any", x, y);
					return;
				}
				foreach (string tag in blockTags) {
					if (!blockedTilesData[x, y].ContainsKey(tag)) {
						Debug.LogWarningFormat("Trying to remove tag {2} from tile {0},{1} but it doesn't have it", x, y, tag);
						continue;
					}
					var affectorList = blockedTilesData[x, y][tag];
					affectorList.Remove(affector);
					if (affectorList.Count == 0) {
						blockedTilesData[x, y].Remove(tag);
						onTileTagChanged?.Invoke(x, y, tag, isAdd);
					}
				}

				if (blockedTilesData[x, y].Count == 0) {
					blockedTilesData[x, y] = null;
				}
			}
		}

		protected void TerrainsChanged() {
			for (int x = 0; x < map.Size.x; ++x) {
				for (int y = 0; y < map.Size.y; ++y) {
					var oldTerrainBlock = terrainBlockData[x, y];
					if (oldTerrainBlock != null) {
						// Old terrain tags are removed through the same counting path, so tags
						// also held by objects stay in place.
						ModifyBlockedRange(x, y, oldTerrainBlock, terrainAffector, false);
						terrainBlockData[x, y] = null;
					}
					
					var newTerrainBlock = map.GetTerrainIntile(x, y).Tags;
					if (newTerrainBlock != null && newTerrainBlock.Count > 0) {
						ModifyBlockedRange(x, y, newTerrainBlock, terrainAffector, true);
						terrainBlockData[x, y] = newTerrainBlock;
					}
				}
			}
		}
		
		protected void CheckInit() {
			if (!initialized) {
				TerrainsChanged();
				initialized = true;
			}
		}
		
		protected bool IsBelongToMovingObject(object affector)
		{
			var pair = affector as Tuple<MapObject, MapObjTypeComponentBlockAround>;
			return affector == ignoreObject || (pair != null && pair.Item1 == ignoreObject);
		}
	}
}
