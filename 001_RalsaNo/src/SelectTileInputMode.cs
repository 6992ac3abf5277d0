/*
 * Input mode for picking single tiles on the displayed map. Moving the mouse shows a highlight
 * prefab on the hovered tile, and a left click passes that tile to the callback. With
 * singleSelect, the mode deactivates after one pick, which also removes the highlight.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class SelectTileInputMode : InputModeSystem {
		public string defaultCursor;

		protected MapInstance map;
		protected Action<GridPosition> onSelect;
		protected bool singleSelect;
		protected string previewPrefabName;
		/// <summary>
		/// The last tile hovered; the highlight is rebuilt only when the mouse enters a different
		/// tile.
		/// </summary>
		protected GridPosition lastMouseGrid;
		protected GameObject preview;
		protected string hintsText;

		public override string DefaultCursor {
			get {
				return defaultCursor;
			}
		}

		protected override string ContextHintsText {
			get {
				return hintsText;
			}
		}

		public SelectTileInputMode(Action<GridPosition> onSelect, bool singleSelect,
				string hintsText = null, string previewPrefabName = "TileHighlightPrefab") : 
				base(SystemsManager.Instance.InputManager) {
			// The map is captured once, so heights come from the map that was displayed when the
			// mode was created.
			map = SystemsManager.Instance.MapManager.DisplayedMap;
			this.hintsText = hintsText;
			this.onSelect = onSelect;
			this.singleSelect = singleSelect;
			this.previewPrefabName = previewPrefabName;
			// Starts from the base cursor; the public field can then be overridden.
			defaultCursor = base.DefaultCursor;
		}

		public override void DeactivateMode() {
			DestroyPreview();
			base.DeactivateMode();
		}
		
		protected override void Register() {
			inputManager.RegisterMouseClick(0, MouseClicked);
			base.Register();
		}
		
		protected override void Unregister() {
			inputManager.UnregisterMouseClick(0, MouseClicked);
			base.Unregister();
		}
		
		protected virtual void MouseClicked(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position) {
			onSelect(position.ToGridPosition());
			if (singleSelect) {
				DeactivateMode();
			}
		}

		protected override void MouseMovedNoDrag(WorldPosition newMousePosition) {
			base.MouseMovedNoDrag(newMousePosition);
			GridPosition pos = newMousePosition.ToGridPosition();
			if (pos != lastMouseGrid) {
				lastMouseGrid = pos;
				ShowSinglePreview(pos);
			}
		}
		
		protected virtual void ShowSinglePreview(GridPosition position) {
			DestroyPreview();
			preview = CreateHighlight(position);
		}

		protected virtual void DestroyPreview() {
			if (preview != null) {
				UnityEngine.Object.Destroy(preview);
			}
		}

		protected virtual GameObject CreateHighlight(GridPosition pos) {
			if (string.IsNullOrEmpty(previewPrefabName)) {
				// A null or empty prefab name turns the highlight off, and preview then stays
				// null.
				return null;
			}
			float height = map.FloorHeightManager.GetHeight(pos);
			GameObject prefab = ResourceLoader<GameObject>.GetResource("Prefabs/Markers", previewPrefabName, false);
			// Placed at the tile's world center, raised by a fixed offset above the floor height,
			// keeping the prefab's own rotation.
			return UnityEngine.Object.Instantiate(prefab, pos.ToWorldCenter().ToVector3(height + NumericConstants.TempGridHighlightHeight), prefab.transform.rotation);
		}
	}
}
