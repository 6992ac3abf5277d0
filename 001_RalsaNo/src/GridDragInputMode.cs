/*
 * Base for modes that act on a rectangle of grid tiles picked by dragging. Without a drag, a
 * single tile highlight follows the mouse. During a drag, the highlights cover every tile between
 * the drag start and the current tile. When the drag ends, PerformAction gets the start and end
 * tiles and the single highlight returns. The map is the displayed map at activation and follows
 * map-change notifications until deactivation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Infrastructure;

namespace RalsaNo {
	public abstract class GridDragInputMode : InputModeSystem {
		protected MapInstance map;
		/// <summary>
		/// The tile under the mouse at the last handled move; new tiles are compared against it so
		/// highlights are not rebuilt when the tile is unchanged.
		/// </summary>
		protected GridPosition lastMouseGrid;

		#region Actions
		protected abstract void PerformAction(GridPosition startPos, GridPosition endPos);
		#endregion
		
		#region Preview handling 
		/// <summary>
		/// One highlight object per highlighted tile; it is emptied whenever the highlights are
		/// destroyed.
		/// </summary>
		protected Dictionary<GridPosition, GameObject> highlights = new Dictionary<GridPosition, GameObject>();
		#endregion
		
		#region Initialize
		protected GridDragInputMode(InputManager inputManager) : base(inputManager) { }
		#endregion
		
		#region Mode management
		public override void ActivateMode(Action onModeDeactivated) {
			// Set before the first highlight is made, because each highlight's height is read from
			// this map's floor.
			map = SystemsManager.Instance?.MapManager?.DisplayedMap;
			if(SystemsManager.Instance?.PubsubManager != null) {
				SystemsManager.Instance.PubsubManager.displayMapChanged += DisplayMapChanged;
			}
			
			base.ActivateMode(onModeDeactivated);
			lastMousePosition = inputManager.GetMapMousePosition();
			lastMouseGrid = lastMousePosition.ToGridPosition();
			dragStartWorldPosition = null;
			highlights.Clear();
			ShowSinglePreview(lastMouseGrid);

		}

		public override void DeactivateMode() {
			DestroyPreviews();
			if(SystemsManager.Instance?.PubsubManager != null) {
				SystemsManager.Instance.PubsubManager.displayMapChanged -= DisplayMapChanged;
			}
			base.DeactivateMode();
			
		}

		protected void DisplayMapChanged(MapInstance map) {
			this.map = map;
		}
		#endregion
		
		#region Mouse control
		protected override void DragMoved(WorldPosition newMousePosition) {
			base.DragMoved(newMousePosition);
			var pos = newMousePosition.ToGridPosition();
			UpdateDragPreview(pos);
			lastMouseGrid = pos;
		}

		protected override void DragEnded() {
			// PerformAction has to run before base.DragEnded, which sets dragStartWorldPosition to
			// null.
			PerformAction(dragStartWorldPosition.ToGridPosition(), lastMouseGrid);
			
			base.DragEnded();
			ShowSinglePreview(lastMouseGrid);
		}
		
		protected override void MouseMovedNoDrag(WorldPosition newMousePosition) {
			base.MouseMovedNoDrag(newMousePosition);
			var pos = newMousePosition.ToGridPosition();
			// Called before lastMouseGrid is updated, so the preview compares the new tile against
			// the previous one.
			UpdatePreviewPosition(pos);
			lastMouseGrid = pos;
		}
		#endregion

		#region Preview handling
		protected virtual void ShowSinglePreview(GridPosition position) {
			DestroyPreviews();
			var item = CreateHighlight(position);
			highlights[position] = item;
		}

		protected virtual void DestroyPreviews() {
			foreach(var highlight in highlights.Values) {
				UnityEngine.Object.Destroy(highlight);
			}
			highlights.Clear();
		}
		
		protected virtual void UpdatePreviewPosition(GridPosition position) {
			// Moving within the same tile returns here and keeps the existing highlight.
			if(lastMouseGrid == position)
				return;
			DestroyPreviews();
			ShowSinglePreview(position);
		}
		
		protected virtual void UpdateDragPreview(GridPosition pos) {
			if(lastMouseGrid == pos)
				return;
			DestroyPreviews();
            // Rebuilds the whole rectangle from the drag start tile to pos, so the highlighted
            // area grows and shrinks with the mouse.
            MapUtils.IterateSquareGrid(map, dragStartWorldPosition.ToGridPosition(), pos, (x, y) => {
	            var grid = new GridPosition(x, y);
	            var item = CreateHighlight(grid);
	            highlights[grid] = item;
            });
		}
		
		protected virtual GameObject CreateHighlight(GridPosition pos) {
			var prefab = ResourceLoader<GameObject>.GetResource("Prefabs/Markers", "TileHighlightPrefab", false);
			// Placed at the tile centre, raised by a fixed offset above that tile's floor height.
			return UnityEngine.Object.Instantiate(prefab, pos.ToWorldCenter().ToVector3(NumericConstants.TempGridHighlightHeight + map.FloorHeightManager.GetHeight(pos)), prefab.transform.rotation);
		}
		#endregion
	}
}
