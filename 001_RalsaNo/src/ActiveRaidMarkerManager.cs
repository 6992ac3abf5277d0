/*
 * Keeps minimap markers for raids that are active now and for spawn cells that are only planned.
 * Raid markers are keyed by ActiveRaid and placed at its spawn cell. UpdateMarkerPositions then
 * moves them to follow the raid's units. Upcoming markers are keyed by GridPosition, so each cell
 * has at most one, and UpdateUpcomingMarkers places them again at their cell centres. Each marker
 * is a GameObject made from a prefab, and every remove path destroys it as well as dropping the
 * key.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo;
using UnityEngine;

namespace RalsaNo
{
	public class ActiveRaidMarkerManager
	{
		private Dictionary<ActiveRaid, GameObject> spawnGroupsToMarkers = new Dictionary<ActiveRaid, GameObject>();
		private Dictionary<ActiveRaid, GameObject> spawnsToMinimapMarkers = new Dictionary<ActiveRaid, GameObject>();
		private Dictionary<GridPosition, GameObject> upcomingSpawnMarkers = new Dictionary<GridPosition, GameObject>();
		public bool HasUpcomingMarkers => upcomingSpawnMarkers.Count > 0;

		public void CreateActiveRaidMarker(ActiveRaid activeRaid)
		{
			spawnsToMinimapMarkers[activeRaid] = CreateMinimapMarker(activeRaid.SpawnPos);
		}

		public void RemoveActiveRaid(ActiveRaid activeRaid)
		{
			// Uses the dictionary indexer, so CreateActiveRaidMarker must have been called for
			// this raid first, or a KeyNotFoundException is thrown.
			Object.Destroy(spawnsToMinimapMarkers[activeRaid]);
			spawnsToMinimapMarkers.Remove(activeRaid);
		}

		public void UpdateMarkerPositions(ActiveRaid spawnGroup)
		{
			// Follows whichever unit the set enumerates first. If the raid has no units, the
			// marker stays where it was last placed.
			WorldPosition enemyPos = spawnGroup.Units.FirstOrDefault()?.CenterPosition;
			if (enemyPos == null)
				return;
			MinimapPanelScript.Instance.ThisDoesntWorkWhenRotating_AddObjectToMinimap(spawnsToMinimapMarkers[spawnGroup].transform as RectTransform, enemyPos);
		}

		public void UpdateUpcomingMarkers()
		{
			foreach (var upcomingMarker in upcomingSpawnMarkers)
			{
				var marker = upcomingMarker.Value;
				var gridPos = upcomingMarker.Key;
				MinimapPanelScript.Instance.ThisDoesntWorkWhenRotating_AddObjectToMinimap(marker.transform as RectTransform,
					gridPos.ToWorldCenter());
			}
		}

		public void AddUpcomingMarker(GridPosition plannedPos)
		{
			// If a marker already exists for this cell, nothing happens, so repeated calls for the
			// same cell do not create extra markers.
			if (upcomingSpawnMarkers.ContainsKey(plannedPos))
				return;
			upcomingSpawnMarkers[plannedPos] = CreateMinimapMarker(plannedPos);
		}

		public void RemoveUpcomingMarker(GridPosition plannedPos)
		{
			if (upcomingSpawnMarkers.ContainsKey(plannedPos))
			{
				Object.Destroy(upcomingSpawnMarkers[plannedPos]);
				upcomingSpawnMarkers.Remove(plannedPos);
			}
		}

		public void ClearUpcomingMarkers()
		{
			foreach (var marker in upcomingSpawnMarkers.Values)
			{
				Object.Destroy(marker);
			}

			// Every marker is destroyed first, so clearing the dictionary leaves no scene objects
			// behind.
			upcomingSpawnMarkers.Clear();
		}

		private GameObject CreateSpawnMarker(GridPosition spawnGrid)
		{
			GameObject marker = Object.Instantiate(
				ResourceLoader<GameObject>.GetResource("Prefabs/Markers", "EnemyDirectionMarkerPrefab"));
			marker.transform.SetParent(SystemsManager.Instance.Hud.transform);
			marker.transform.SetAsFirstSibling();
			return marker;
		}

		private GameObject CreateMinimapMarker(GridPosition spawnGrid)
		{
			// The prefab is loaded as a RectTransform, so the instance can be handed straight to
			// the minimap call, which places it at the cell's world centre.
			var marker = Object.Instantiate(
				ResourceLoader<RectTransform>.GetResource("Prefabs/Markers", "EnemyDirectionMinimapMarkerPrefab"));
			MinimapPanelScript.Instance.ThisDoesntWorkWhenRotating_AddObjectToMinimap(marker, spawnGrid.ToWorldCenter());
			return marker.gameObject;
		}
	}
}
