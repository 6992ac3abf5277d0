/*
 * Idle mode: left and right clicks do nothing here, and the Esc binding is taken away after
 * registration, so neither Esc nor a right click ends this mode.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo {
    public class DefaultInputMode : InputModeSystem {
		protected SelectionManager selectionManager;

		public DefaultInputMode(InputManager inputManager, SelectionManager selectionManager) : base(inputManager) {
			this.selectionManager = selectionManager;
		}

		#region Mouse control
		protected override void Register() {
			inputManager.RegisterMouseClick(0, MouseClicked);
			
			base.Register();
			// Undoes the Cancel binding that base.Register just added, so EscClicked does not run
			// from this mode.
			inputManager.UnregisterKeyPressed(KeyId.Cancel, EscClicked, false);
		}

		protected override void Unregister() {
			inputManager.UnregisterMouseClick(0, MouseClicked);
			
			base.Unregister();
		}
		#endregion
		
		protected void MouseClicked(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position) {
		}

		/// <summary>
		/// Overrides the base behaviour, which deactivates the mode on a right click.
		/// </summary>
		protected override void RightMouseClicked(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position) {
			//do nothing
		}
	}
}
