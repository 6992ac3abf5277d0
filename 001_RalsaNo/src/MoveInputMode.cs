/*
 * Reuses the build preview, rotation and availability overlay to relocate an existing object. A
 * left click moves the original object to the clicked position with the current rotation, then
 * leaves this mode and reopens move in the demolish submenu.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo {
	public class MoveInputMode : BuildInputMode {
		#region Core fields
		private MapObject origObject;
		#endregion

		#region Initialize
		public MoveInputMode(
			InputManager inputManager,
			BuildManager buildManager,
			ConstructionType construction,
			MapInstance map,
			MapObject origObject,
			MapScript mapDisplayScript
		) : base(inputManager, buildManager, construction, map, mapDisplayScript) {
			this.origObject = origObject;
		}
		#endregion

		#region Commands
		protected override void BuildObject(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position) {
			buildManager.MoveObject(constructionType, map, position, rotation, origObject, true);
			availabilityDisplay.SetDirty();
			
			// The mode ends after a single move, and the submenu's move activation follows it.
			DeactivateMode();
			HudBottomLeftScript.Instance.DemolishSubmenu.ActivateMove();
		}
		#endregion
	}
}
