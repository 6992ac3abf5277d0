/*
 * Keeps one boolean blocked-tile grid per entity filter, built on demand from the tag data held by
 * a BlockedTilesTagsManager. Each filter gets an integer id that indexes blockerInstances, so
 * callers can keep the id and fetch the grid later. Tag changes reported by the tag manager are
 * only queued per tag. On the next Simulate, the queued positions are rechecked for every filter
 * that mentions that tag, and changed grids are updated in place. One blocker-map-changed event is
 * then dispatched per changed id.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class BlockedTilesManager {
		protected List<BlockedTilesInstance> blockerInstances;
		/// <summary>
		/// Maps each filter to its index in blockerInstances; GetBlockerMapId returns -1 when no
		/// grid exists yet.
		/// </summary>
		protected Dictionary<EntityFilterType, int> filterToId;
		protected BlockedTilesTagsManager blockedTagsManager;
		protected MapInstance map;
		/// <summary>
		/// Maps each tag name to the tile positions whose blocking for that tag changed since the
		/// last recalculation; cleared at the end of RecalcTagChanges.
		/// </summary>
		protected Dictionary<string, HashSet<GridPosition>> changedTagPositions = new Dictionary<string, HashSet<GridPosition>>();
		protected bool initialized;

		public BlockedTilesManager(MapInstance map) {
			blockerInstances = new List<BlockedTilesInstance>(10);
			filterToId = new Dictionary<EntityFilterType, int>();
			this.map = map;
			blockedTagsManager = new BlockedTilesTagsManager(map);
			// Every tag change lands in changedTagPositions, including the first terrain pass the
			// tag manager runs on its first query.
			blockedTagsManager.onTileTagChanged += TileTagChanged;
		}

		public BlockedTilesInstance GetBlockerMap(int id) {
			// There is no range check, so the id must come from GetBlockerMapId or
			// GetOrCreateBlockerMap.
			return blockerInstances[id];
		}
		
		public BlockedTilesInstance GetOrCreateBlockerMap(EntityFilterType filter) {
			int id = GetBlockerMapId(filter);
			if (id < 0) {
				id = AddNewBlocker(filter);
			}
			return blockerInstances[id];
		}

		public int GetBlockerMapId(EntityFilterType filter) {
			return filterToId.GetOrDefault(filter, -1);
		}

		public bool IsTileBlocked(int x, int y, string tag) {
			return blockedTagsManager.IsTileBlocked(x, y, tag);
		}

		public bool IsTileBlocked(int x, int y, HashSet<string> blockersToCheck) {
			return blockedTagsManager.IsTileBlocked(x, y, blockersToCheck);
		}
		
		public void Simulate(float deltaTime, float unscaledTime) {
			if (changedTagPositions.Count > 0) {
				RecalcTagChanges();
			}
		}
		
		protected int AddNewBlocker(EntityFilterType filter) {
			bool[,] blockedTiles = new bool[map.Size.x, map.Size.y];
			int newId = -1;
			// Reuses the first null slot, if any, before growing the list, so ids stay dense.
			for (int i = 0; i < blockerInstances.Count; ++i) {
				if (blockerInstances[i] == null) {
					newId = i;
					break;
				}
			}
			if (newId < 0) {
				newId = blockerInstances.Count;
				blockerInstances.Add(null);
			}
			
			var retval = new BlockedTilesInstance(newId, filter, blockedTiles);
			// The grid is filled before it is stored and registered under the filter.
			CalculateBlockerInstanceFromScratch(retval);
			
			filterToId[filter] = newId;
			blockerInstances[newId] = retval;
			
			return newId;
		}

		protected void CalculateBlockerInstanceFromScratch(BlockedTilesInstance instance) {
			int totalBlocked = 0;
			int totalTiles = 0;
			for (int x = 0; x < map.Size.x; ++x) {
				for (int y = 0; y < map.Size.y; ++y) {
					++totalTiles;
					// Only the filter's include tags decide blocking: a tile is blocked if it
					// carries any of them.
					instance.blockedTiles[x, y] = IsTileBlocked(x, y, instance.filter.IncludeTagsList);
					totalBlocked += instance.blockedTiles[x, y] ? 1 : 0;
				}
			}
            
			Debug.LogFormat("Filter {0} blocked: {1}/{2}", instance.filter.Key, totalBlocked, totalTiles);
		}

		protected HashSet<int> GetRelevantMapIds(string tag) {
			HashSet<int> retval = new HashSet<int>();
			foreach (var valuePair in filterToId) {
				if (valuePair.Key.IncludeTagsList.Contains(tag) || valuePair.Key.ExcludeTagsList.Contains(tag)) {
					retval.Add(valuePair.Value);
				}
			}
			return retval;
		}

		protected void TileTagChanged(int x, int y, string tag, bool isAdd) {
			changedTagPositions.GetOrAddNew(tag).Add(new GridPosition(x, y));
		}
		
		protected void RecalcTagChanges() {
			Dictionary<int, HashSet<GridPosition>> mapIdToChanges = new Dictionary<int, HashSet<GridPosition>>();
			foreach (var valuePair in changedTagPositions) {
				foreach (int id in GetRelevantMapIds(valuePair.Key)) {
					var set = mapIdToChanges.GetOrAddNew(id);
					foreach (var pos in valuePair.Value) {
						set.Add(pos);
					}
				}
			}
            
			var dirtyMaps = new HashSet<int>();
			foreach (var pair in mapIdToChanges) {
				// Only the queued positions are rechecked, and only maps where a tile actually
				// flipped are marked dirty.
				var instance = blockerInstances[pair.Key];
				foreach (GridPosition pos in pair.Value) {
					bool oldBlocked = instance.blockedTiles[pos.x, pos.y];
					bool newBlocked = IsTileBlocked(pos.x, pos.y, instance.filter.IncludeTagsList);
					if (oldBlocked != newBlocked) {
						instance.blockedTiles[pos.x, pos.y] = newBlocked;
						dirtyMaps.Add(pair.Key);
					}
				}
			}
            
			foreach (var id in dirtyMaps) {
				PubsubManager.Instance.DispatchBlockerMapChanged(id);
			}

			changedTagPositions.Clear();
		}
	}
}
