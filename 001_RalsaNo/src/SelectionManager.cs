/*
 * Routes click and drag selection. A click first looks for a player-controlled unit among the
 * clicked objects and selects it; failing that, it opens the window for the first map object. The
 * return value tells the caller whether the click was handled. A drag selects every
 * player-controlled unit inside the screen rectangle. Both selection paths go through
 * UnitsSelected, which switches to a new unit-control input mode and publishes the selected units.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
	public class SelectionManager
	{
		private PanelManagerScript panelManager;

		public SelectionManager(PanelManagerScript panelManager)
		{
			this.panelManager = panelManager;
		}

		public bool OpenObjectGui(MapObject obj)
		{
			var panel = panelManager.OpenSelectedObjectWindow(obj);
			// A panel with no widgets counts as not handled, so the click is reported false even
			// though the window was opened.
			return panel.HasWidgets;
		}

		public bool MouseClicked(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position)
		{
			Unit playerUnit = clickableObjects.Select(x => x.MapEntity).Where(x => x is Unit && !((x as Unit).GetComponentsOfType<UnitComponentPlayerControlled>().IsEmpty())).Cast<Unit>().FirstOrDefault();
			if (playerUnit != null)
			{
				// Only the unit's first player-control component is selected.
				UnitsSelected(new UnitComponentPlayerControlled[] { playerUnit.GetComponentsOfType<UnitComponentPlayerControlled>().First() });
				return true;
			}

			MapObject selectedObject = clickableObjects.Select(x => x.MapEntity).Where(x => x is MapObject).Cast<MapObject>().FirstOrDefault();
			// OpenObjectGui is called only when an object was found, because the &&
			// short-circuits.
			if (selectedObject != null && OpenObjectGui(selectedObject))
			{
				return true;
			}

			return false;
		}

		public void MouseDragSelected(Vector2 screenStart, Vector2 screenEnd)
		{
			var playerControlled = SystemsManager.Instance.InputManager.GetClicableObjectsInDrag(screenStart, screenEnd)
				.Select(x => x.MapEntity)
				.Where(x => x is Unit && !(x as Unit).GetComponentsOfType<UnitComponentPlayerControlled>().IsEmpty())
				.Select(x => x.ThisMapEntity.GetComponentsOfType<UnitComponentPlayerControlled>().FirstOrDefault());

			UnitComponentPlayerControlled[] dragged = playerControlled.ToArray();
			// An empty drag leaves the current input mode and selection unchanged.
			if (dragged.Length > 0)
			{
				UnitsSelected(dragged);
				return;
			}
		}

		private void UnitsSelected(UnitComponentPlayerControlled[] controllers)
		{
			SystemsManager.Instance.SetActiveInputMode(new UnitControlInputMode(controllers, SystemsManager.Instance.InputManager, this));
			SystemsManager.Instance.PubsubManager.DispatchUnitsSelected(controllers.Select(x => x.Unit).ToArray());
		}
	}
}
