/*
 * Draws named debug overlays on map tiles. Each marker is a bare GameObject that spawns one
 * highlight prefab per grid position as its child. A static table maps each id to its live marker,
 * so creating a marker with an id already in use first tears down the old one. Removal destroys
 * the highlights and the object, and the table entry is dropped in OnDestroy.
 */
using Infrastructure;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo {
    public class DebugTileMarker : MonoBehaviour {
        protected MapInstance map;
        protected string id;
        protected IEnumerable<GridPosition> positions;

        public static void Create(string id, MapInstance map, IEnumerable<GridPosition> positions) {
            if (activeMarkers.ContainsKey(id)) {
                RemoveMarker(id);
            }
            var marker = new GameObject("DebugMarker - " + id).AddComponent<DebugTileMarker>();
            // Initialize must run before CreateHighlights, since CreateHighlight reads map and
            // positions.
            marker.Initialize(id, map, positions);
            marker.CreateHighlights();
            activeMarkers[id] = marker;
        }
        public static void RemoveMarker(string id) {
            if (activeMarkers.ContainsKey(id)) {
                var marker = activeMarkers[id];
                marker.DestroyPreviews();
                Destroy(marker.gameObject);
            }
        }
        private void OnDestroy() {
            // Destroy is deferred to the end of the frame, so when Create replaces a marker, the
            // old one's OnDestroy runs after the new one is stored under the same id; the identity
            // check keeps that new entry.
            if (activeMarkers.TryGetValue(id, out var marker) && marker == this) {
                activeMarkers.Remove(id);
            }
        }
        protected void Initialize(string id, MapInstance map, IEnumerable<GridPosition> positions) {
            this.id = id;
            this.map = map;
            this.positions = positions;
        }
        protected void CreateHighlights() {
            DestroyPreviews();
            foreach (var pos in positions) {
                GameObject highlight = CreateHighlight(pos);
                // A duplicate position overwrites its entry, leaving the earlier highlight
                // untracked here, though it still goes when the parent object is destroyed.
                highlights[pos] = highlight;
            }
        }
        protected virtual void DestroyPreviews() {
            foreach (GameObject go in highlights.Values) {
                Destroy(go);
            }
            highlights.Clear();
        }
        protected virtual GameObject CreateHighlight(GridPosition pos) {
            GameObject tileHighlightPrefab = ResourceLoader<GameObject>.GetResource("Prefabs/Markers", "TileHighlightPrefab");
            GameObject obj = Instantiate(tileHighlightPrefab, pos.ToWorldCenter().ToVector3(NumericConstants.TempGridHighlightHeight + map.FloorHeightManager.GetHeight(pos)), tileHighlightPrefab.transform.rotation);
            obj.transform.SetParent(transform);
            return obj;
        }
        protected Dictionary<GridPosition, GameObject> highlights = new Dictionary<GridPosition, GameObject>();
        protected static Dictionary<string, DebugTileMarker> activeMarkers = new Dictionary<string, DebugTileMarker>();
    }
}
