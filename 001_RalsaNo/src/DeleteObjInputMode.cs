/*
 * Drag-to-delete mode: when a drag ends, every object in the tiles of the dragged rectangle is
 * removed. Every unit whose centre falls on a tile in that rectangle is removed too.
 */
using System.Linq;
using Infrastructure;

namespace RalsaNo {
	public class DeleteObjInputMode : GridDragInputMode {
		public DeleteObjInputMode(InputManager inputManager) : base(inputManager) { }

		protected override void PerformAction(GridPosition startPos, GridPosition endPos) {
			MapUtils.GetRect(startPos, endPos, out var startRect, out var endRect);
			MapUtils.IterateSquareGrid(map, startRect, endRect, (x, y) => {
				// ToArray snapshots the tile's objects so removing them does not alter the
				// sequence being looped over.
				foreach(var obj in map.ObjectsManager.GetObjectsInTile(new GridPosition(x, y)).ToArray()) {
					map.ObjectsManager.RemoveObject(obj);
				}
			});

			// Units are matched by the grid tile of their centre, using the same corners GetRect
			// gave the tile walk.
			foreach(var unit in map.UnitsManager.Objects.ToArray()) {
				var unitPos = unit.CenterPosition.ToGridPosition();
				if(MapUtils.IsInBoundsSorted(startRect, endRect, unitPos)) {
					map.UnitsManager.RemoveObject(unit);
				}
			}
			
		}
	}
}
